/*
 * Drives ExtensionController end to end against the in-memory Server from KayakoServer, which
 * listens on a loopback port chosen once for the class and checks each request's API key and
 * signature. The Server is static, so tickets, posts and attachments made by one test stay for the
 * others and their ids keep growing, which is why tests look items up by the ids the API returned.
 * Some tests read Server.Tickets directly to check fields the library's Ticket type does not
 * carry, such as metadata, breadcrumb and rating.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using KayakoRestApi.Controllers;
using KayakoRestApi.Core.Tickets;
using KayakoServer;
using Xunit;

namespace KayakoRestApi.Tests
{
	public class ExtensionControllerTests
	{
		/// <summary>
		/// Static initializers run in textual order, so Url is set before Server below reads it;
		/// swapping the two fields would start Server with a null prefix.
		/// </summary>
		private static readonly string Url = "http://127.0.0.1:" + FreePort() + "/";
		private static readonly Server Server = new Server(Url, "key", "secret");
		private readonly ExtensionController api = new KayakoClient("guid", "key", "secret", Url + "api/index.php").Extension;

		private static int FreePort()
		{
			// Port 0 lets the system pick a free port, and the listener is stopped at once so that
			// Server can bind it.
			var listener = new TcpListener(IPAddress.Loopback, 0);
			listener.Start();
			var port = ((IPEndPoint)listener.LocalEndpoint).Port;
			listener.Stop();
			return port;
		}

		private Ticket NewTicket()
		{
			return api.CreateTicket(1, "Crash", "It crashes", 5, 1, "en", null, null);
		}

		private static void AssertNow(DateTime dateTime)
		{
			// Accepts a time from 5 seconds ahead of the current UTC time to 60 seconds behind it,
			// so a local time in a zone away from UTC fails.
			Assert.InRange((DateTime.UtcNow - dateTime).TotalSeconds, -5, 60);
		}

		[Fact]
		public void GetUserWithEmptyRequestGivesNullAndSendsNothing()
		{
			// No URL to send to: any request would throw.
			var client = new KayakoClient("guid", "key", "secret", "");
			Assert.Null(client.Extension.GetUser(""));
		}

		[Fact]
		public void KnowledgebaseOfOneGameAndLanguage()
		{
			Assert.Equal(new[] { "Getting started" }, api.GetKnowledgebaseCategories("100", "en").Select(x => x.Title));
			var article = Assert.Single(api.GetKnowledgebaseArticles("100", "de"));
			Assert.Equal("Spiel installieren", article.Subject);
			// The list leaves the article text out, so Contents is null here, and
			// GetArticleContent fetches the text.
			Assert.Null(article.Contents);
		}

		[Fact]
		public void ArticleContentUnlessAlreadyKnown()
		{
			var article = api.GetArticleContent(3);
			Assert.Equal("Write to us within 14 days.", article.Contents);
			// The article's own Dateline is given as the known one, so nothing newer exists, the
			// reply body is empty and the result is null.
			Assert.Null(api.GetArticleContent(3, article.Dateline));
		}

		[Fact]
		public void UserData()
		{
			var user = api.GetUser("{\"fullname\":\"Jane Doe\",\"email\":\"jane@example.com\"}");
			Assert.Equal("Jane Doe", user.FullName);
			Assert.Equal("jane@example.com", user.Email);
		}

		[Fact]
		public void CreatedTicketIsAmongTheUsersTickets()
		{
			// The &, %, > and spaces check that subject, contents, metadata and breadcrumb survive
			// the form body.
			var ticket = api.CreateTicket(2, "Crash & burn", "Lost 50%", 5, 1, "en", new Dictionary<string, string> { { "level", "7" } }, "Home > Help");
			api.AddAttachment(ticket.Id, ticket.LastPost.Id, 5, "log.txt", "trace");
			var found = Assert.Single(api.GetTickets(5, 2), x => x.Id == ticket.Id);
			Assert.Equal("Crash & burn", found.Subject);
			Assert.Equal("Lost 50%", found.LastPost.Contents);
			AssertNow(found.LastPost.DateTime);
			Assert.True(found.LastPost.HasAttachments);
			// The Server numbers items from 1 by list size, so ticket id n sits at index n - 1.
			Assert.Equal("7", (string)Server.Tickets[ticket.Id - 1]["metadata"]["level"]);
			Assert.Equal("Home > Help", (string)Server.Tickets[ticket.Id - 1]["breadcrumb"]);
		}

		[Fact]
		public void ReplyThenAllPostsOrThoseAfterAKnownOne()
		{
			var ticket = NewTicket();
			var reply = api.AddPost(ticket.Id, 5, "Still there?");
			Assert.Equal("Still there?", reply.Contents);
			Assert.Equal(new[] { "It crashes", "Still there?" }, api.GetTicketPosts(ticket.Id, 5).Select(x => x.Contents));
			// Passing the first post's id asks only for later posts, so the reply is the one post
			// left.
			var after = Assert.Single(api.GetTicketPosts(ticket.Id, 5, ticket.LastPost.Id));
			Assert.Equal(reply.Id, after.Id);
			AssertNow(after.DateTime);
		}

		[Fact]
		public void RateTicket()
		{
			var ticket = NewTicket();
			Assert.Equal("Quick help, thanks", api.RateTicket(ticket.Id, 5, 4, "Quick help, thanks").Contents);
			Assert.Equal("4", (string)Server.Tickets[ticket.Id - 1]["rating"]);
		}

		[Fact]
		public void UpdateMetadataAndBreadcrumbs()
		{
			var ticket = NewTicket();
			// The quotes and backslashes check the JSON escaping of the metadata on its way to the
			// Server.
			api.UpdateMetadata(ticket.Id, 5, new Dictionary<string, string> { { "note", "say \"hi\" \\o/" } }, "Shop & Store");
			Assert.Equal("say \"hi\" \\o/", (string)Server.Tickets[ticket.Id - 1]["metadata"]["note"]);
			Assert.Equal("Shop & Store", (string)Server.Tickets[ticket.Id - 1]["breadcrumb"]);
		}

		[Fact]
		public void TicketTypesOfALanguage()
		{
			Assert.Equal(new[] { "Problem" }, api.GetTicketTypes("de").Select(x => x.Title));
		}

		[Fact]
		public void AttachFileThenPostAttachmentsAndOneById()
		{
			var ticket = NewTicket();
			var post = api.AddPost(ticket.Id, 5, "Here is the log");
			var attachment = api.AddAttachment(ticket.Id, post.Id, 5, "crash log.txt", "line 1\nline 2");
			Assert.Equal("crash log.txt", Assert.Single(api.GetPostAttachments(ticket.Id, post.Id)).FileName);
			Assert.Equal("line 1\nline 2", api.GetAttachmentById(attachment.Id, post.Id, ticket.Id).Contents);
		}

		[Fact]
		public void WrongSecretKeyIsRefused()
		{
			var client = new KayakoClient("guid", "key", "wrong", Url + "api/index.php");
			// A wrong secret gives a signature that the Server rejects with 401, and
			// EnsureSuccessStatusCode turns that status into this exception.
			var error = Assert.Throws<HttpRequestException>(() => client.Extension.GetTicketTypes("en"));
			Assert.Equal(HttpStatusCode.Unauthorized, error.StatusCode);
		}
	}
}
