/*
 * Holds the KayakoApiRequest connector that derived controllers send their calls through, built
 * either from credentials, URL and proxy or handed in ready-made.
 */
using System.Net;
using KayakoRestApi.Net;

namespace KayakoRestApi.Controllers
{
	public class BaseController
	{
		public KayakoApiRequest Connector { get; set; }
		/// <summary>
		/// Without a request type argument, requests default to ApiRequestType.QueryString.
		/// </summary>
		public BaseController(string userGuid, string apiKey, string secretKey, string apiUrl, IWebProxy proxy)
		{
			Connector = new KayakoApiRequest(userGuid, apiKey, secretKey, apiUrl, proxy, ApiRequestType.QueryString);
		}

		public BaseController(string userGuid, string apiKey, string secretKey, string apiUrl, IWebProxy proxy, ApiRequestType requestType)
		{
			Connector = new KayakoApiRequest(userGuid, apiKey, secretKey, apiUrl, proxy, requestType);
		}

		public BaseController(KayakoApiRequest kayakoApiRequest)
		{
			Connector = kayakoApiRequest;
		}
	}
}
