/*
 * Builds a form body by joining name=value pairs with &. Values go in as given, so callers escape
 * them first.
 */
using System.Collections.Generic;

namespace KayakoRestApi.Text
{
	public class RequestBodyBuilder
	{
		private readonly List<string> parts = new List<string>();

		public void AppendRequestData(string name, object value)
		{
			parts.Add(name + "=" + value);
		}

		public override string ToString()
		{
			return string.Join("&", parts);
		}
	}
}
