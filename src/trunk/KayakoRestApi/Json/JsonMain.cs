/*
 * Serializes any object to JSON text with Json.NET, indented only when indent is true.
 */
using Newtonsoft.Json;

namespace Json
{
	public static class JsonMain
	{
		public static string ToJsonStr(object value, bool indent)
		{
			return JsonConvert.SerializeObject(value, indent ? Formatting.Indented : Formatting.None);
		}
	}
}
