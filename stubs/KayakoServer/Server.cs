// Stand-in for the Kayako helpdesk server with the studio's game extension module, which can't be had here:
// a small in-memory helpdesk on HttpListener serving the routes that KayakoRestApi's ExtensionController calls.
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Linq;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Web;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace KayakoServer
{
	public class Server
	{
		public readonly JObject Data = JObject.Parse(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "data.json")));
		public readonly List<JObject> Users = new List<JObject>();
		public readonly List<JObject> Tickets = new List<JObject>();
		public readonly List<JObject> Posts = new List<JObject>();
		public readonly List<JObject> Attachments = new List<JObject>();
		private readonly HttpListener listener = new HttpListener();
		private readonly string apiKey;
		private readonly string secretKey;

		public static void Main(string[] args)
		{
			new Server(args[0], args[1], args[2]);
			Console.WriteLine("Kayako stand-in listening on " + args[0] + "api/index.php");
			Thread.Sleep(Timeout.Infinite);
		}

		public Server(string prefix, string apiKey, string secretKey)
		{
			this.apiKey = apiKey;
			this.secretKey = secretKey;
			listener.Prefixes.Add(prefix);
			listener.Start();
			new Thread(() =>
			{
				while (true)
				{
					Serve(listener.GetContext());
				}
			}) { IsBackground = true }.Start();
		}

		private void Serve(HttpListenerContext context)
		{
			var query = HttpUtility.ParseQueryString(context.Request.Url.Query);
			var form = HttpUtility.ParseQueryString(new StreamReader(context.Request.InputStream).ReadToEnd());
			var signature = HMACSHA256.HashData(Encoding.UTF8.GetBytes(secretKey), Encoding.UTF8.GetBytes(query["salt"] ?? ""));
			var reply = "";
			if (query["apikey"] != apiKey || query["signature"] != Convert.ToBase64String(signature))
			{
				context.Response.StatusCode = 401;
			}
			else
			{
				try
				{
					var result = Route(query, form);
					reply = result == null ? "" : JsonConvert.SerializeObject(result);
				}
				catch (Exception)
				{
					context.Response.StatusCode = 404;
				}
			}

			var bytes = Encoding.UTF8.GetBytes(reply);
			context.Response.ContentType = "application/json";
			context.Response.OutputStream.Write(bytes, 0, bytes.Length);
			context.Response.Close();
		}

		private object Route(NameValueCollection query, NameValueCollection form)
		{
			var path = query["e"].Trim('/').Split('/');
			var a = path.Skip(3).ToArray();
			switch (string.Join("/", path.Take(3)))
			{
				case "Knowledgebase/Category/GetByGame":
					return Find(Data["categories"], "appid", a[0], "lang", a[1]);
				case "Knowledgebase/Article/GetByGame":
					return Find(Data["articles"], "appid", a[0], "lang", a[1])
						.Select(x => query["content"] == "0" ? new JObject(((JObject)x).Properties().Where(p => p.Name != "contents")) : x);
				case "Knowledgebase/Article/Show":
					var article = Find(Data["articles"], "id", a[0]).First();
					return query["knowndateline"] != null && (long)article["dateline"] <= long.Parse(query["knowndateline"]) ? null : article;
				case "Base/User/GetUserData":
					var request = JObject.Parse(form["user_request"]);
					var user = Find(Users, "guid", query["userguid"]).FirstOrDefault();
					if (user == null)
					{
						form["guid"] = query["userguid"];
						user = Add(Users, form, "guid");
					}

					user["fullname"] = request["fullname"];
					user["email"] = request["email"];
					return user;
				case "Tickets/Ticket/PostNewTicket":
					var ticket = Add(Tickets, form, "departmentid", "subject", "userid", "typeid", "lang", "breadcrumb");
					ticket["metadata"] = form["metadata"] == null ? new JObject() : JObject.Parse(form["metadata"]);
					form["ticketid"] = (string)ticket["id"];
					Add(Posts, form, "ticketid", "userid", "contents");
					return WithLastPost(ticket);
				case "Tickets/Ticket/Of":
					return Find(Tickets, "userid", a[0], "departmentid", a[1]).Select(x => WithLastPost((JObject)x));
				case "Tickets/TicketPost/Of":
					Find(Tickets, "id", a[0], "userid", a[1]).First();
					return Find(Posts, "ticketid", a[0]).Where(x => (int)x["id"] > int.Parse(query["lastTicketPostId"] ?? "0")).Select(x => WithAttachments((JObject)x));
				case "Tickets/TicketPost/CreatePost":
					return WithAttachments(Add(Posts, form, "ticketid", "userid", "contents"));
				case "Tickets/Ticket/SubmitSurvey":
					Find(Tickets, "id", form["ticketid"], "userid", form["userid"]).First()["rating"] = form["ratevalue"];
					form["contents"] = form["description"];
					return WithAttachments(Add(Posts, form, "ticketid", "userid", "contents"));
				case "Tickets/Ticket/UpdateMetadata":
					ticket = (JObject)Find(Tickets, "id", a[0], "userid", a[1]).First();
					if (form["metadata"] != null)
					{
						// The client sends the JSON text escaped as inside a JSON string literal.
						foreach (JObject item in JArray.Parse(JsonConvert.DeserializeObject<string>("\"" + form["metadata"] + "\"")))
						{
							((JObject)ticket["metadata"]).Merge(item);
						}
					}

					if (form["breadcrumb"] != null)
					{
						ticket["breadcrumb"] = form["breadcrumb"];
					}

					return true;
				case "Tickets/TicketType/GetList":
					return Find(Data["tickettypes"], "lang", a[0]);
				case "Tickets/TicketAttachment/CreateAttachment":
					return Add(Attachments, form, "ticketid", "ticketpostid", "userid", "contents", "filename");
				case "Tickets/TicketAttachment/GetAttachments":
					return Find(Attachments, "ticketid", a[0], "ticketpostid", a[1]);
				case "Tickets/TicketAttachment/GetAttachmentById":
					return Find(Attachments, "id", a[0], "ticketid", a[1], "ticketpostid", a[2]).First();
			}

			throw new KeyNotFoundException(query["e"]);
		}

		private static IEnumerable<JToken> Find(IEnumerable<JToken> items, params string[] pairs)
		{
			return items.Where(x => Enumerable.Range(0, pairs.Length / 2).All(i => (string)x[pairs[2 * i]] == pairs[2 * i + 1])).ToList();
		}

		private static JObject Add(List<JObject> items, NameValueCollection form, params string[] names)
		{
			var item = new JObject { ["id"] = items.Count + 1, ["dateline"] = DateTimeOffset.UtcNow.ToUnixTimeSeconds() };
			foreach (var name in names)
			{
				item[name] = form[name];
			}

			items.Add(item);
			return item;
		}

		private JObject WithAttachments(JObject post)
		{
			var result = (JObject)post.DeepClone();
			result["attachments"] = new JArray(Find(Attachments, "ticketpostid", (string)post["id"]));
			return result;
		}

		private JObject WithLastPost(JObject ticket)
		{
			var result = (JObject)ticket.DeepClone();
			result["lastpost"] = WithAttachments((JObject)Find(Posts, "ticketid", (string)ticket["id"]).Last());
			return result;
		}
	}
}
