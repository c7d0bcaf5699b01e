// Stand-in for the Unity 4 engine's UnityEngine.WWW: a real HTTP GET (HttpClient, 10 s timeout), done when the request ends; a coroutine
// that yields it resumes then. The texture of a download is a blank image (no image is decoded).
using System;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;

namespace UnityEngine
{
	public class WWW
	{
		static readonly HttpClient client = new HttpClient { Timeout = TimeSpan.FromSeconds(10) };

		readonly Task<byte[]> request;
		Texture2D m_texture;

		public string url { get; private set; }

		public WWW(string url)
		{
			this.url = url;
			try {
				request = client.GetByteArrayAsync(url);
			} catch (Exception e) {
				request = Task.FromException<byte[]>(e);
			}
		}

		public bool isDone { get { return request.IsCompleted; } }

		// Null until done, and when the request succeeded.
		public string error
		{
			get
			{
				if (!request.IsCompleted || request.Status == TaskStatus.RanToCompletion) return null;
				Exception e = request.Exception != null ? request.Exception.GetBaseException() : null;
				return e != null ? e.Message : "Request canceled (timeout)";
			}
		}

		public byte[] bytes { get { return isDone && error == null ? request.Result : new byte[0]; } }

		public string text { get { return Encoding.UTF8.GetString(bytes); } }

		public Texture2D texture
		{
			get
			{
				if (m_texture == null) {
					m_texture = new Texture2D(8, 8);
					m_texture.name = url;
				}
				return m_texture;
			}
		}

		public static string EscapeURL(string s)
		{
			return WebUtility.UrlEncode(s);
		}
	}
}
