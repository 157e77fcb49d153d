// Stand-in for UnityEngine.WWW (Unity engine, not available here): fetches its URL over HTTP when made
// (so it is done at once) and gives the body as bytes, text or a texture.
using System;
using System.Net.Http;

namespace UnityEngine
{
	public class WWW : IDisposable
	{
		static readonly HttpClient client = new HttpClient { Timeout = TimeSpan.FromSeconds(10) };
		public readonly string url;
		public readonly byte[] bytes = new byte[0];
		public readonly string error;

		public WWW(string url)
		{
			this.url = url;
			try
			{
				HttpResponseMessage response = client.GetAsync(url).GetAwaiter().GetResult();
				bytes = response.Content.ReadAsByteArrayAsync().GetAwaiter().GetResult();
				if (!response.IsSuccessStatusCode)
					error = (int)response.StatusCode + " " + response.ReasonPhrase;
			}
			catch (Exception e)
			{
				error = e.Message;
			}
		}

		public bool isDone { get { return true; } }
		public string text { get { return System.Text.Encoding.UTF8.GetString(bytes); } }

		public Texture2D texture
		{
			get
			{
				var result = new Texture2D(2, 2);
				result.LoadImage(bytes);
				return result;
			}
		}

		public void Dispose() { }
	}
}
