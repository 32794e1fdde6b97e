/*
 * Holds one ticket post from an API reply, with its time both as a Dateline number and as a
 * DateTime, and with its attachments.
 */
using System;
using System.Collections.Generic;

namespace KayakoRestApi.Core.Tickets
{
	public class TicketPost
	{
		public int Id { get; set; }
		public int TicketId { get; set; }
		public int UserId { get; set; }
		public string Contents { get; set; }
		public long Dateline { get; set; }
		public DateTime DateTime { get; set; }
		public bool HasAttachments { get; set; }
		public List<TicketAttachment> Attachments { get; set; }
	}
}
