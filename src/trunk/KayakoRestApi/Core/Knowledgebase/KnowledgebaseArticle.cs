/*
 * Holds one knowledgebase article as deserialized from an API reply.
 */
namespace KayakoRestApi.Core.Knowledgebase
{
	public class KnowledgebaseArticle
	{
		public int Id { get; set; }
		public int CategoryId { get; set; }
		public string Subject { get; set; }
		public string Contents { get; set; }
		public long Dateline { get; set; }
	}
}
