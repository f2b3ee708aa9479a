// Stand-in for Unity's WWW: a real HTTP GET (HttpClient) started at construction; a coroutine may yield it until done.
using System;
using System.Net.Http;
using System.Threading.Tasks;

namespace UnityEngine
{
	public sealed class WWW
	{
		private static readonly HttpClient client = new HttpClient { Timeout = TimeSpan.FromSeconds(30) };
		private readonly Task<byte[]> request;
		private string failure;

		public WWW(string url) { request = Get(url); }

		// a coroutine yielding this resumes on the next frame with the answer, as on a fast network
		internal void WaitDone() { request.Wait(); }

		public string error { get { request.Wait(); return failure; } }

		public byte[] bytes { get { return request.Result; } }

		public string text { get { return System.Text.Encoding.UTF8.GetString(request.Result); } }

		private async Task<byte[]> Get(string url)
		{
			try
			{
				using (HttpResponseMessage response = await client.GetAsync(url).ConfigureAwait(false))
				{
					byte[] body = await response.Content.ReadAsByteArrayAsync().ConfigureAwait(false);
					if (!response.IsSuccessStatusCode) failure = (int)response.StatusCode + " " + response.ReasonPhrase;
					return body;
				}
			}
			catch (Exception e)
			{
				failure = e.Message;
				return new byte[0];
			}
		}
	}
}
