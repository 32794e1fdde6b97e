/*
 * Holds one ticket from an API reply, with one nested post in LastPost.
 */
namespace KayakoRestApi.Core.Tickets
{
	public class Ticket
	{
		public int Id { get; set; }
		public int DepartmentId { get; set; }
		public int TypeId { get; set; }
		public int UserId { get; set; }
		public string Subject { get; set; }
		public TicketPost LastPost { get; set; }
	}
}
