// Stand-in for the Facebook Unity SDK's FB: a sign-in service where nobody is ever logged in.
using System.Collections.Generic;
using Facebook;

public static class FB
{
	public static string AppId { get { return string.Empty; } }
	public static bool IsLoggedIn { get { return false; } }
	public static string UserId { get { return string.Empty; } }
	public static string AccessToken { get { return string.Empty; } }

	public static void Init(InitDelegate onInitComplete, HideUnityDelegate onHideUnity, string authResponse)
	{
		onInitComplete();
	}

	public static void Login(string scope, FacebookDelegate callback)
	{
		// Unlike the SDK, which opens a login dialog, this stub calls back at once with the error
		// "Not logged in".
		callback(new FBResult(string.Empty, "Not logged in"));
	}

	public static void Logout()
	{
	}

	public static void API(string query, HttpMethod method, FacebookDelegate callback, Dictionary<string, string> formData = null)
	{
		callback(new FBResult(string.Empty, "Not logged in"));
	}

	public static void Feed(string toId, string link, string linkName, string linkCaption, string linkDescription, string picture,
		string mediaSource, string actionName, string actionLink, string reference, Dictionary<string, string[]> properties, FacebookDelegate callback)
	{
		callback(new FBResult(string.Empty, "Not logged in"));
	}
}
