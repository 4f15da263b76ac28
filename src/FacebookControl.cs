using UnityEngine;
using Facebook.Unity;
using System.Collections.Generic;

/// <summary>
/// The logged-in Facebook user, the friends and their pictures, cached from the SDK's graph
/// answers. The cache is made again when another user logs in.
/// </summary>
public class FacebookControl {

	private static string userId;
	private static Dictionary<string, string> names = new Dictionary<string, string>();
	private static List<string> friendIds = new List<string>();
	private static Dictionary<string, Sprite> pictures = new Dictionary<string, Sprite>();

	public static bool IsLoggedIn() {
		return FB.IsLoggedIn;
	}

	public static string GetUserId() {
		Load ();
		return userId;
	}

	public static string GetName(string id) {
		Load ();
		string name;
		names.TryGetValue (id, out name);
		return name;
	}

	public static List<string> GetFriendIds() {
		Load ();
		return friendIds;
	}

	/// <summary>
	/// Null until the picture has loaded; the first call asks for it.
	/// </summary>
	public static Sprite GetPiture(string id) {
		Load ();
		Sprite sprite;
		if (pictures.TryGetValue (id, out sprite) == false) {
			pictures[id] = null;
			FB.API ("/" + id + "/picture", HttpMethod.GET, result => {
				if (result.Texture != null) {
					pictures[id] = Sprite.Create (result.Texture, new Rect (0, 0, result.Texture.width, result.Texture.height), new Vector2 (0.5f, 0.5f));
				}
			});
		}
		return pictures[id];
	}

	private static void Load() {
		string currentId = IsLoggedIn () ? AccessToken.CurrentAccessToken.UserId : null;
		if (currentId == userId) {
			return;
		}
		userId = currentId;
		names.Clear ();
		friendIds = new List<string> ();
		pictures.Clear ();
		if (userId != null) {
			FB.API ("/me?fields=id,name,friends", HttpMethod.GET, OnMe);
		}
	}

	private static void OnMe(GraphResult result) {
		if (result.ResultDictionary == null) {
			return;
		}
		names[userId] = result.ResultDictionary["name"] as string;
		Dictionary<string, object> friends = result.ResultDictionary["friends"] as Dictionary<string, object>;
		foreach (Dictionary<string, object> friend in friends["data"] as List<object>) {
			string id = friend["id"] as string;
			names[id] = friend["name"] as string;
			friendIds.Add (id);
		}
	}
}
