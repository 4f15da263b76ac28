// Stand-in for the Unity engine's WWW (not Unity's code): a real HTTP POST of the given bytes as a
// form body. It is sent when it is made and is done from the next frame on. The environment
// variable WWW_HOST=host:port replaces the host and port of every address.
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading.Tasks;

namespace UnityEngine
{
	public class WWW : IDisposable
	{
		private static readonly HttpClient client = new HttpClient { Timeout = TimeSpan.FromSeconds(10) };
		private static readonly List<Task> inFlight = new List<Task>();

		private readonly int madeFrame = EngineHost.frameCount;
		private readonly Task<(string text, string error)> request;

		public WWW(string url, byte[] postData)
		{
			request = Post(Rehost(url), postData);
			lock (inFlight) inFlight.Add(request);
		}

		public bool isDone => EngineHost.frameCount > madeFrame && request.IsCompleted;
		public string error => isDone ? request.Result.error : null;
		public string text => isDone ? request.Result.text : string.Empty;

		public void Dispose()
		{
		}

		// The frame loop waits for requests in flight, a few seconds at most.
		internal static void WaitInFlight()
		{
			Task[] tasks;
			lock (inFlight)
			{
				inFlight.RemoveAll(t => t.IsCompleted);
				tasks = inFlight.ToArray();
			}
			Task.WaitAll(tasks, TimeSpan.FromSeconds(3));
		}

		private static string Rehost(string url)
		{
			string host = Environment.GetEnvironmentVariable("WWW_HOST");
			if (string.IsNullOrEmpty(host)) return url;
			string[] parts = host.Split(':');
			UriBuilder builder = new UriBuilder(url) { Host = parts[0] };
			if (parts.Length > 1) builder.Port = int.Parse(parts[1]);
			return builder.Uri.ToString();
		}

		private static async Task<(string, string)> Post(string url, byte[] postData)
		{
			try
			{
				ByteArrayContent content = new ByteArrayContent(postData);
				content.Headers.ContentType = new MediaTypeHeaderValue("application/x-www-form-urlencoded");
				using HttpResponseMessage response = await client.PostAsync(url, content).ConfigureAwait(false);
				string text = await response.Content.ReadAsStringAsync().ConfigureAwait(false);
				return (text, response.IsSuccessStatusCode ? null : (int)response.StatusCode + " " + response.ReasonPhrase);
			}
			catch (Exception e)
			{
				return (null, e.Message);
			}
		}
	}
}
