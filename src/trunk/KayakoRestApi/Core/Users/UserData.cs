/*
 * Holds a user's id, full name and email from an API reply.
 */
namespace KayakoRestApi.Core.Users
{
	public class UserData
	{
		public int Id { get; set; }
		public string FullName { get; set; }
		public string Email { get; set; }
	}
}
