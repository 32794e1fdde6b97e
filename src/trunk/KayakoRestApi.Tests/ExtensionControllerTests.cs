using Xunit;

namespace KayakoRestApi.Tests
{
	public class ExtensionControllerTests
	{
		[Fact]
		public void GetUserWithEmptyRequestGivesNullAndSendsNothing()
		{
			// No URL to send to: any request would throw.
			var client = new KayakoClient("guid", "key", "secret", "");
			Assert.Null(client.Extension.GetUser(""));
		}
	}
}
