/*
 * A file-based program built against the library project. It fetches the user for a fixed GUID
 * from a name and email given as JSON, lists the English knowledgebase categories for "100", opens
 * a ticket for that user and lists that user's tickets.
 */
#:project ../src/trunk/KayakoRestApi/KayakoRestApi.csproj
// The library's one short example: dotnet run examples/Example.cs -- <api url> <api key> <secret key>
using System;
using KayakoRestApi;

// The command line gives URL, API key and secret key in that order, but the constructor takes the
// URL last, so args[0] goes to the fourth parameter.
var client = new KayakoClient("example-user", args[1], args[2], args[0]);
var user = client.Extension.GetUser("{\"fullname\":\"Jane Doe\",\"email\":\"jane@example.com\"}");
Console.WriteLine("User " + user.Id + ": " + user.FullName + " <" + user.Email + ">");

foreach (var category in client.Extension.GetKnowledgebaseCategories("100", "en"))
{
	Console.WriteLine("Category " + category.Id + ": " + category.Title);
}

var ticket = client.Extension.CreateTicket(1, "Cannot log in", "The game says my password is wrong.", user.Id, 1, "en", null, null);
Console.WriteLine("Created ticket " + ticket.Id + ": " + ticket.Subject + " (" + ticket.LastPost.Contents + ", " + ticket.LastPost.DateTime + ")");

foreach (var item in client.Extension.GetTickets(user.Id, 1))
{
	Console.WriteLine("Ticket " + item.Id + " of user " + item.UserId + ": " + item.Subject);
}
