/*
 * Holds one attachment with its ticket and post ids and its contents as text.
 */
namespace KayakoRestApi.Core.Tickets
{
	public class TicketAttachment
	{
		public int Id { get; set; }
		public int TicketId { get; set; }
		public int TicketPostId { get; set; }
		public string FileName { get; set; }
		public string Contents { get; set; }
	}
}
