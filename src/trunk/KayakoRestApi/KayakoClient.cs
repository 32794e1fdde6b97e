/*
 * Entry point of the library: builds one ExtensionController from the user GUID, keys, API URL and
 * optional proxy, and exposes it as Extension.
 */
using System.Net;
using KayakoRestApi.Controllers;

namespace KayakoRestApi
{
	public class KayakoClient
	{
		public ExtensionController Extension { get; private set; }

		public KayakoClient(string userGuid, string apiKey, string secretKey, string apiUrl, IWebProxy proxy = null)
		{
			Extension = new ExtensionController(userGuid, apiKey, secretKey, apiUrl, proxy);
		}
	}
}
