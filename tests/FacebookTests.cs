/*
 * Exercises Facebook friend handling against the test server. Linked registers another player with
 * a best score and a Facebook link, then wipes local state so the next login starts over. The
 * tests check that friend scores are fetched, sorted by score and counted; that the player's own
 * entry follows the best score; that linking stores and clears the Facebook id on the server; and
 * that score slots show pictures of friends holding a given score.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Facebook.Unity;
using LitJson;
using UnityEngine;
using Xunit;

public class FacebookTests : GameTest
{
	/// <summary>
	/// Eight hex characters of a fresh GUID, so the Facebook ids in each test don't collide with
	/// players that other tests left on the shared server.
	/// </summary>
	private readonly string id = Guid.NewGuid().ToString("N").Substring(0, 8);

	// Another player, linked to Facebook id fbId with that best score.
	private static void Linked(string fbId, int score)
	{
		FB.LogIn(fbId, "Name " + fbId, new Dictionary<string, string>());
		Registered();
		NetworkControl.Send_HighScore(score);
		NetworkControl.Send_Facebook(null);
		// Runs 0.3 game seconds so the score and link requests reach the server, then drops
		// objects and PlayerPrefs so the next Registered call creates a new player.
		EngineHost.Run(0.3f);
		EngineHost.Clear();
		PlayerPrefs.DeleteAll();
	}

	[Fact]
	public void FriendScoresAreFetchedOncePerLoginSortedAndCounted()
	{
		Linked(id + "a", 50);
		Linked(id + "b", 90);
		// The third friend was never linked, so only two of the three ids have server entries.
		FB.LogIn(id, "Me", new Dictionary<string, string> { { id + "a", "A" }, { id + "b", "B" }, { id + "c", "Unknown" } });
		long uid = Registered();
		DataControl.CheckFriendData();
		// The friend count reported for this uid must reach 2, one for each linked friend.
		Until(() => Server.Count(uid, "set_friend_count.php") == 2);
		// Highest score first: b with 90 comes before a with 50.
		Assert.Equal(new[] { id + "b", id + "a" }, DataControl.FriendList.Select(f => f["FB_ID"].ToString()));
		// A second check while still logged in leaves two entries rather than appending a second
		// fetch.
		DataControl.CheckFriendData();
		Assert.Equal(2, DataControl.FriendList.Count);

		FB.LogOut();
		DataControl.CheckFriendData();
		Assert.Empty(DataControl.FriendList);
	}

	[Fact]
	public void FriendCountsAndMyEntryFollowTheBestScore()
	{
		FB.LogIn(id, "Me", new Dictionary<string, string>());
		// Scores are JSON strings here; x and y tie at 70, and the player's own entry holds 10.
		DataControl.FriendList = new[] { ("x", 70), (id, 10), ("y", 70) }.Select(f => JsonMapper.ToObject($"{{\"FB_ID\":\"{f.Item1}\",\"SCORE\":\"{f.Item2}\"}}")).ToList();
		Assert.Equal(2, DataControl.FriendData_GetCount(70));
		DataControl.Best_Score = 100;
		// With Best_Score raised to 100, the update moves the own entry to the front with that
		// score, so no entry is left at 10.
		DataControl.FriendData_MyData_Update();
		Assert.Equal(id, DataControl.FriendList[0]["FB_ID"].ToString());
		Assert.Equal(1, DataControl.FriendData_GetCount(100));
		Assert.Equal(0, DataControl.FriendData_GetCount(10));
	}

	[Fact]
	public void LinkingKeepsAndClearsTheFacebookId()
	{
		FB.LogIn(id, "Me", new Dictionary<string, string>());
		Registered();
		JsonData found = null;
		// Send_Facebook links the logged-in id, and its callback then reads that id back from the
		// server.
		NetworkControl.Send_Facebook(item => NetworkControl.Send_Facebook_Info(id, info => found = info, null));
		Until(() => found != null);
		Assert.Equal(id, found["DATA"]["FB_ID"].ToString());
		found = null;
		NetworkControl.Send_Facebook_Delete(item => NetworkControl.Send_Facebook_Info(id, info => found = info, null));
		Until(() => found != null);
		// Once the link is deleted, the server answers with a null DATA node.
		Assert.Null(found["DATA"]);
	}

	[Fact]
	public void SlotsShowFriendsWithThatScoreAndTheirPictures()
	{
		FB.LogIn(id, "Me", new Dictionary<string, string>());
		// Scores are JSON numbers here; three friends share 70, but only two slots exist.
		DataControl.FriendList = new[] { ("f1", 70), ("f2", 50), ("f3", 70), ("f4", 70) }.Select(f => JsonMapper.ToObject($"{{\"FB_ID\":\"{f.Item1}\",\"SCORE\":{f.Item2}}}")).ToList();
		FBSlotScript slots = Make<FBSlotScript>();
		slots.Frame = new[] { new GameObject("Frame0"), new GameObject("Frame1") };
		slots.Slot = new[] { Make<SpriteRenderer>("Slot0").gameObject, Make<SpriteRenderer>("Slot1").gameObject };
		foreach (GameObject frame in slots.Frame) frame.SetActive(false);
		slots.SetScore(70);
		EngineHost.Run(0.2f);
		Assert.True(slots.Frame.All(frame => frame.activeSelf));
		// Each sprite is named after a Facebook id, and the first two friends at 70 fill the slots
		// in list order, so f4 gets none.
		Assert.Equal(new[] { "f1", "f3" }, slots.Slot.Select(slot => slot.GetComponent<SpriteRenderer>().sprite.name));
	}
}
