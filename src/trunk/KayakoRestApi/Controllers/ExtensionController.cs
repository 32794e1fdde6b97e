/*
 * Wraps REST endpoints for knowledgebase content, user data, tickets, posts and attachments as
 * typed calls on the inherited Connector. Each method either fills a path template with
 * string.Format or builds a form body with RequestBodyBuilder. It then hands that to ExecuteGet or
 * ExecutePost along with the type to deserialize into. Subjects, contents, comments, file names
 * and breadcrumbs are URI-escaped before they go into a body. Ticket and post results are
 * post-processed: the Dateline seconds become a DateTime and HasAttachments is set from the
 * attachment list, so callers receive both fields filled.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using KayakoRestApi.Core.Knowledgebase;
using KayakoRestApi.Core.Tickets;
using KayakoRestApi.Core.Users;
using KayakoRestApi.Net;
using KayakoRestApi.Text;
using KayakoRestApi.Utilities;
using Json;

namespace KayakoRestApi.Controllers
{
    /// <summary>
    /// The constructors are internal, so instances can only be created by code inside this
    /// assembly.
    /// </summary>
    public class ExtensionController : BaseController
    {
        #region CONSTANTS
        private const string KbApiCategoriesByGame = "/Knowledgebase/Category/GetByGame/{0}/{1}";
        /// <summary>
        /// Unlike the categories template, this one ends with a fixed content=0 parameter after the
        /// language segment.
        /// </summary>
        private const string KbApiArticlesByGame = "/Knowledgebase/Article/GetByGame/{0}/{1}&content=0";
        private const string KbApiGetArticleById = "/Knowledgebase/Article/Show/{0}";

        private const string GetUserDataStr = "/Base/User/GetUserData";

        private const string UpdateMetadataStr = "/Tickets/Ticket/UpdateMetadata/{0}/{1}";
        private const string GetTicketsStr = "/Tickets/Ticket/Of/{0}/{1}";
        private const string GetTicketPostsStr = "/Tickets/TicketPost/Of/{0}/{1}/";
        private const string CreateTicketStr = "/Tickets/Ticket/PostNewTicket/";
        private const string RateTicketStr = "/Tickets/Ticket/SubmitSurvey/";
        private const string AddPostStr = "/Tickets/TicketPost/CreatePost/";
        private const string GetTicketTypesStr = "/Tickets/TicketType/GetList/{0}";

        private const string AddAttachmentStr = "/Tickets/TicketAttachment/CreateAttachment/";
        private const string GetPostAttachmentsStr = "/Tickets/TicketAttachment/GetAttachments/{0}/{1}";
        private const string GetAttachmentByIdStr = "/Tickets/TicketAttachment/GetAttachmentById/{0}/{1}/{2}";
        #endregion
        internal ExtensionController(string userGuid, string apiKey, string secretKey, string apiUrl, IWebProxy proxy)
            : base(userGuid, apiKey, secretKey, apiUrl, proxy)
        {
        }

        internal ExtensionController(string userGuid, string apiKey, string secretKey, string apiUrl, IWebProxy proxy, ApiRequestType requestType)
            : base(userGuid, apiKey, secretKey, apiUrl, proxy, requestType)
        {
        }

        #region KNOWLEDGEBASE

        public List<KnowledgebaseCategory> GetKnowledgebaseCategories(string appId, string lang)
        {
            var url = string.Format(KbApiCategoriesByGame, appId, lang);
            return Connector.ExecuteGet<List<KnowledgebaseCategory>>(url);
        }

        public List<KnowledgebaseArticle> GetKnowledgebaseArticles(string appId, string lang)
        {
            var url = string.Format(KbApiArticlesByGame, appId, lang);
            return Connector.ExecuteGet<List<KnowledgebaseArticle>>(url);
        }

        public KnowledgebaseArticle GetArticleContent(int id, long? lastTime = null)
        {
            var url = string.Format(KbApiGetArticleById, id);

            // The knowndateline parameter is added only when a time is supplied; with null the URL
            // is the bare template.
            if (lastTime != null)
            {
                url = url + "&knowndateline=" + lastTime;
            }

            return Connector.ExecuteGet<KnowledgebaseArticle>(url);
        }


        #endregion

        #region USERS

        public UserData GetUser(string requestJson)
        {
            // Null or empty input returns null without contacting the server.
            if (string.IsNullOrEmpty(requestJson))
            {
                return null;
            }

            var body = new RequestBodyBuilder();
            // The caller's JSON is passed through as the user_request field exactly as given, with
            // no escaping here.
            body.AppendRequestData("user_request", requestJson);

            return Connector.ExecutePost<UserData>(GetUserDataStr, body.ToString());
        }

        #endregion

        #region TICKETS

        public void UpdateMetadata(int ticketId, int userId, Dictionary<string, string> metadata, string breadcrumbs)
        {
            var url = string.Format(UpdateMetadataStr, ticketId, userId);

            var body = new RequestBodyBuilder();
            // Metadata is sent only when non-empty; a null or empty dictionary leaves the field
            // out entirely.
            if (metadata != null && metadata.Count > 0)
            {
                // Serialized to JSON, JSON-escaped and wrapped in square brackets, whereas
                // CreateTicket URI-escapes the JSON and adds no brackets.
                var metadataData = Utility.JsonEscape(JsonMain.ToJsonStr(metadata, false));
                body.AppendRequestData("metadata", "[" + metadataData + "]");
            }

            // An empty breadcrumbs string is still sent; only null omits the field.
            if (breadcrumbs != null)
            {
                body.AppendRequestData("breadcrumb", Utility.UriEscape(breadcrumbs));
            }

            // The boolean result is discarded, so this method tells the caller nothing about the
            // server's answer.
            Connector.ExecutePost<bool>(url, body.ToString());
        }

        public List<Ticket> GetTickets(int userId, int departmentId)
        {
            var url = string.Format(GetTicketsStr, userId, departmentId);
            var list = Connector.ExecuteGet<List<Ticket>>(url);
            // A null result from the connector is returned as null, not as an empty list.
            if (list == null)
            {
                return null;
            }

            // Only tickets with a LastPost are touched; the others keep whatever DateTime and
            // HasAttachments deserialization gave them.
            foreach (var ticket in list.Where(ticket => ticket.LastPost != null))
            {
                // Dateline counts seconds since the Unix epoch, so a Dateline of 3600 yields one
                // hour past the epoch; the result has DateTimeKind.Unspecified.
                ticket.LastPost.DateTime = new DateTime(1970, 1, 1, 0, 0, 0, 0).AddSeconds(ticket.LastPost.Dateline);
                // An empty attachment list counts the same as a missing one.
                ticket.LastPost.HasAttachments = ticket.LastPost.Attachments != null && ticket.LastPost.Attachments.Count != 0;
            }

            return list;
        }

        public List<TicketPost> GetTicketPosts(int ticketId, int userId, int? knownPostId = null)
        {
            var url = string.Format(GetTicketPostsStr, ticketId, userId);
            // With a known post id, lastTicketPostId is appended after the template's trailing
            // slash; with null, the URL is the bare template.
            if (knownPostId != null)
            {
                url = url + "&lastTicketPostId=" + knownPostId.Value;
            }

            var list = Connector.ExecuteGet<List<TicketPost>>(url);
            if (list != null)
            {
                foreach (var item in list)
                {
                    // Every returned post gets the same epoch conversion and attachment flag as a
                    // ticket's LastPost.
                    item.DateTime = new DateTime(1970, 1, 1, 0, 0, 0, 0).AddSeconds(item.Dateline);
                    item.HasAttachments = item.Attachments != null && item.Attachments.Count != 0;
                }
            }

            return list;
        }

        public Ticket CreateTicket(int departmentId, string subject, string contents, int userId, int ticketType, string lang, Dictionary<string, string> metadata, string breadcrumbs)
        {
            var body = new RequestBodyBuilder();
            // Numeric ids and lang are sent unescaped; subject, contents, metadata and breadcrumbs
            // are URI-escaped.
            body.AppendRequestData("departmentid", departmentId);
            body.AppendRequestData("subject", Utility.UriEscape(subject));
            body.AppendRequestData("contents", Utility.UriEscape(contents));
            body.AppendRequestData("userid", userId);
            body.AppendRequestData("typeid", ticketType);
            body.AppendRequestData("lang", lang);
            if (metadata != null && metadata.Count > 0)
            {
                body.AppendRequestData("metadata", Utility.UriEscape(JsonMain.ToJsonStr(metadata, false)));
            }

            if (breadcrumbs != null)
            {
                body.AppendRequestData("breadcrumb", Utility.UriEscape(breadcrumbs));                
            }

            var item = Connector.ExecutePost<Ticket>(CreateTicketStr, body.ToString());
            // Only the LastPost of the created ticket gets its DateTime and HasAttachments filled.
            if (item != null && item.LastPost != null)
            {
                item.LastPost.DateTime = new DateTime(1970, 1, 1, 0, 0, 0, 0).AddSeconds(item.LastPost.Dateline);
                item.LastPost.HasAttachments = item.LastPost.Attachments != null && item.LastPost.Attachments.Count != 0;
            }

            return item;
        }

        public TicketPost RateTicket(int ticketId, int userId, int rating, string comment)
        {
            var body = new RequestBodyBuilder();
            body.AppendRequestData("ticketid", ticketId);
            body.AppendRequestData("userid", userId);
            body.AppendRequestData("ratevalue", rating);
            // The comment is URI-escaped, while the ids and the rating are sent as plain numbers.
            body.AppendRequestData("description", Utility.UriEscape(comment));

            var item = Connector.ExecutePost<TicketPost>(RateTicketStr, body.ToString());
            if (item != null)
            {
                item.DateTime = new DateTime(1970, 1, 1, 0, 0, 0, 0).AddSeconds(item.Dateline);
                // HasAttachments is set to false rather than read from Attachments, unlike the
                // other post results.
                item.HasAttachments = false;
            }

            return item;
        }

        public TicketPost AddPost(int ticketId, int userId, string message)
        {
            var body = new RequestBodyBuilder();
            body.AppendRequestData("ticketid", ticketId);
            body.AppendRequestData("userid", userId);
            body.AppendRequestData("contents", Utility.UriEscape(message));

            var item = Connector.ExecutePost<TicketPost>(AddPostStr, body.ToString());
            if (item != null)
            {
                item.DateTime = new DateTime(1970, 1, 1, 0, 0, 0, 0).AddSeconds(item.Dateline);
                item.HasAttachments = item.Attachments != null && item.Attachments.Count != 0;
            }

            return item;
        }

        public List<TicketType> GetTicketTypes(string lang)
        {
            // lang goes into the path as given, with no escaping.
            var url = string.Format(GetTicketTypesStr, lang);

            return Connector.ExecuteGet<List<TicketType>>(url);
        }

        #endregion

        #region ATTACHMENTS

        public TicketAttachment AddAttachment(int ticketId, int postId, int userId, string filename, string content)
        {
            var body = new RequestBodyBuilder();
            body.AppendRequestData("ticketid", ticketId);
            body.AppendRequestData("ticketpostid", postId);
            body.AppendRequestData("userid", userId);
            // content is URI-escaped as given; no other encoding is applied here.
            body.AppendRequestData("contents", Utility.UriEscape(content));
            body.AppendRequestData("filename", Utility.UriEscape(filename));

            // The deserialized attachment is returned unchanged; attachments get no date or flag
            // post-processing.
            return Connector.ExecutePost<TicketAttachment>(AddAttachmentStr, body.ToString());
        }

        public List<TicketAttachment> GetPostAttachments(int ticketId, int postId)
        {
            var url = string.Format(GetPostAttachmentsStr, ticketId, postId);
            return Connector.ExecuteGet<List<TicketAttachment>>(url);
        }

        public TicketAttachment GetAttachmentById(int attachmentId, int postId, int ticketId)
        {
            // The template takes the ticket id before the post id, so the arguments are reordered
            // relative to the parameter list.
            var url = string.Format(GetAttachmentByIdStr, attachmentId, ticketId, postId);
            return Connector.ExecuteGet<TicketAttachment>(url);
        }

        #endregion
    }
}
