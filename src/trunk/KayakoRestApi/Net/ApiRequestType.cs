/*
 * The request kinds that KayakoApiRequest's constructor accepts.
 */
namespace KayakoRestApi.Net
{
	public enum ApiRequestType
	{
		QueryString
	}
}
