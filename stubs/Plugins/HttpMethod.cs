// Stand-in for the Facebook Unity SDK's Facebook.HttpMethod.
namespace Facebook
{
	public enum HttpMethod
	{
		GET,
		POST,
	}
}
