/*
 * Holds one ticket type, its id and title, from an API reply.
 */
namespace KayakoRestApi.Core.Tickets
{
	public class TicketType
	{
		public int Id { get; set; }
		public string Title { get; set; }
	}
}
