// Stand-in for Facebook's SDK (not its code): a sign-in service that can't be had here. It is
// logged out until a caller (a test) logs a user in with the friends the real service would know;
// graph queries answer from that: "/me" with the id, name and friends, "/{id}/picture" with a
// blank picture for that id.
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Facebook.Unity
{
	public delegate void FacebookDelegate<T>(T result);

	public enum HttpMethod
	{
		GET
	}

	public class GraphResult
	{
		public IDictionary<string, object> ResultDictionary { get; internal set; }
		public Texture2D Texture { get; internal set; }
	}

	public class AccessToken
	{
		public static AccessToken CurrentAccessToken { get; private set; }

		public string UserId { get; private set; }

		internal static void Set(string userId) => CurrentAccessToken = userId == null ? null : new AccessToken { UserId = userId };
	}

	public static class FB
	{
		private static string userName;
		private static Dictionary<string, string> friends = new Dictionary<string, string>();

		public static bool IsLoggedIn => AccessToken.CurrentAccessToken != null;

		public static void LogIn(string userId, string name, Dictionary<string, string> friendNames)
		{
			AccessToken.Set(userId);
			userName = name;
			friends = friendNames;
		}

		public static void LogOut() => AccessToken.Set(null);

		public static void API(string query, HttpMethod method, FacebookDelegate<GraphResult> callback)
		{
			GraphResult result = new GraphResult();
			if (query.EndsWith("/picture"))
			{
				result.Texture = new Texture2D(50, 50) { name = query.Split('/')[1] };
			}
			else if (query.StartsWith("/me") && IsLoggedIn)
			{
				List<object> data = friends.Select(f => (object)new Dictionary<string, object> { { "id", f.Key }, { "name", f.Value } }).ToList();
				result.ResultDictionary = new Dictionary<string, object>
				{
					{ "id", AccessToken.CurrentAccessToken.UserId },
					{ "name", userName },
					{ "friends", new Dictionary<string, object> { { "data", data } } }
				};
			}
			callback(result);
		}
	}
}
