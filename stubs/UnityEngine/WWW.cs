// Stand-in for the Unity 4 engine's UnityEngine.WWW; issue 3 makes the real HTTP GET, until then nothing is fetched.
using System.Net;

namespace UnityEngine
{
	public class WWW
	{
		public string url { get; private set; }
		public string error { get; private set; }
		public Texture2D texture { get; private set; }

		public WWW(string url)
		{
			this.url = url;
			error = "WWW: not fetched by the engine stand-in";
		}

		public static string EscapeURL(string s)
		{
			return WebUtility.UrlEncode(s);
		}
	}
}
