/*
 * Holds one knowledgebase category, its id and title, from an API reply.
 */
namespace KayakoRestApi.Core.Knowledgebase
{
	public class KnowledgebaseCategory
	{
		public int Id { get; set; }
		public string Title { get; set; }
	}
}
