/*
 * Sends one signed HTTP call to the API and turns the JSON reply into a typed result. Each call
 * gets a fresh random salt and an HMAC-SHA256 of that salt keyed with the secret key. The query
 * string carries the API method, user GUID, API key, salt and Base64 signature, and POST calls
 * also carry the given form body. A status code outside the success range throws
 * HttpRequestException.
 */
using System;
using System.Net;
using System.Net.Http;
using System.Security.Cryptography;
using System.Text;
using Newtonsoft.Json;

namespace KayakoRestApi.Net
{
	public class KayakoApiRequest
	{
		private readonly string userGuid;
		private readonly string apiKey;
		private readonly string secretKey;
		private readonly string apiUrl;
		private readonly HttpClient client;

		// ApiRequestType has the one value QueryString: the API method travels in the query string, ?e=<method>.
		public KayakoApiRequest(string userGuid, string apiKey, string secretKey, string apiUrl, IWebProxy proxy, ApiRequestType requestType)
		{
			this.userGuid = userGuid;
			this.apiKey = apiKey;
			this.secretKey = secretKey;
			this.apiUrl = apiUrl;
			// Without a proxy, UseProxy is false, so requests skip any system proxy as well.
			client = new HttpClient(new HttpClientHandler { Proxy = proxy, UseProxy = proxy != null });
		}

		public T ExecuteGet<T>(string apiMethod)
		{
			return Execute<T>(HttpMethod.Get, apiMethod, null);
		}

		public T ExecutePost<T>(string apiMethod, string parameters)
		{
			return Execute<T>(HttpMethod.Post, apiMethod, parameters);
		}

		private T Execute<T>(HttpMethod method, string apiMethod, string parameters)
		{
			// The "N" format gives 32 hex digits without hyphens, so the salt needs no escaping in
			// the URL.
			var salt = Guid.NewGuid().ToString("N");
			var signature = Convert.ToBase64String(HMACSHA256.HashData(Encoding.UTF8.GetBytes(secretKey), Encoding.UTF8.GetBytes(salt)));
			// apiMethod is added as given, so callers must pass it already fit for a URL.
			var url = apiUrl + "?e=" + apiMethod + "&userguid=" + Uri.EscapeDataString(userGuid) + "&apikey=" + Uri.EscapeDataString(apiKey)
				+ "&salt=" + salt + "&signature=" + Uri.EscapeDataString(signature);

			var request = new HttpRequestMessage(method, url);
			if (parameters != null)
			{
				request.Content = new StringContent(parameters, Encoding.UTF8, "application/x-www-form-urlencoded");
			}

			var response = client.Send(request);
			response.EnsureSuccessStatusCode();
			var body = response.Content.ReadAsStringAsync().Result;
			// An empty body gives default(T), for example null for a class or false for bool.
			return string.IsNullOrEmpty(body) ? default(T) : JsonConvert.DeserializeObject<T>(body);
		}
	}
}
