/*
 * Escapes text for URIs, or for a JSON string literal by doubling backslashes before escaping
 * quotes.
 */
using System;

namespace KayakoRestApi.Utilities
{
	public static class Utility
	{
		public static string UriEscape(string value)
		{
			return Uri.EscapeDataString(value);
		}

		public static string JsonEscape(string value)
		{
			return value.Replace("\\", "\\\\").Replace("\"", "\\\"");
		}
	}
}
