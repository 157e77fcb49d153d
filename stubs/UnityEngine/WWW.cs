// Stand-in for UnityEngine.WWW (Unity engine, not available here): fetches its URL over HTTP when made
// (so it is done at once) and gives the body as bytes or a texture.
using System;
using System.Net.Http;

namespace UnityEngine
{
	public class WWW : IDisposable
	{
		static readonly HttpClient client = new HttpClient { Timeout = TimeSpan.FromSeconds(10) };
		public readonly string url;
		public readonly byte[] bytes = new byte[0];

		public WWW(string url)
		{
			this.url = url;
			try
			{
				bytes = client.GetByteArrayAsync(url).GetAwaiter().GetResult();
			}
			catch (HttpRequestException e)
			{
				Debug.LogWarning("WWW " + url + ": " + e.Message);
			}
		}

		/// <summary>
		/// Always true; in Unity it waits for the download.
		/// </summary>
		public bool isDone { get { return true; } }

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
