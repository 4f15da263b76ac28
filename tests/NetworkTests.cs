/*
 * Checks the network layer against the test server: registration and its retry, scores and
 * ranking, count reporting, the timed event poll, the ad id, purchase and Facebook calls, rejected
 * request bodies and the promotion popup. Each test drives the game with EngineHost frames and
 * waits with Until, then reads the results from DataControl, from callbacks or from the server's
 * own counters.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Net.Http;
using LitJson;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class NetworkTests : GameTest
{
	[Fact]
	public void RegistrationSavesTheUidOnceAndStartsTheEventPoll()
	{
		int players = Server.Players;
		long uid = Registered();
		// The uid is saved under both keys, and Tapjoy's user id is set to it as text.
		Assert.True(PlayerPrefs.HasKey("uid_1_1") && PlayerPrefs.HasKey("uid_2_1"));
		Assert.Equal(uid.ToString(), TapjoyUnity.Tapjoy.UserId);
		Until(() => DataControl.EventData != null);
		// After a restart, Init reads the saved uid instead of registering again, so the server's
		// player count rises by exactly one.
		Restart();
		DataControl.Init();
		EngineHost.Run(1f);
		Assert.Equal(uid, DataControl.GetUID());
		Assert.Equal(players + 1, Server.Players);
	}

	[Fact]
	public void RegistrationRetriesWithoutAServer()
	{
		// A port that was free a moment ago, so nothing listens there and every request fails.
		Environment.SetEnvironmentVariable("WWW_HOST", "127.0.0.1:" + FreePort());
		DataControl.Init();
		EngineHost.Run(2f);
		// Two seconds without a server leave the uid at 0; once the host points back at the
		// server, the retrying registration completes.
		Assert.Equal(0, DataControl.GetUID());
		Environment.SetEnvironmentVariable("WWW_HOST", Host);
		Until(() => DataControl.GetUID() != 0);
	}

	[Fact]
	public void ScoresKeepTheBestAndTheRankingComesBack()
	{
		long uid = Registered();
		JsonData ranking = null;
		DataControl.Score = 120;
		NetworkControl.Send_Score(true, null);
		// 90 is below the 120 already sent, so the stored best stays 120.
		NetworkControl.Send_HighScore(90);
		EngineHost.Run(0.5f);
		Assert.Equal(120, Server.BestScore(uid));
		NetworkControl.Send_HighScore(150);
		NetworkControl.Send_Get_Ranking(item => ranking = item, null);
		Until(() => ranking != null);
		Assert.Equal(150, Server.BestScore(uid));
		DataControl.RankData = ranking;
		// MY_GLOBAL_RANK counts from 1, hence rank - 1 to index GLOBAL_RANK.
		int rank = (int)ranking["MY_GLOBAL_RANK"];
		Assert.Equal(150, (int)DataControl.RankData["GLOBAL_RANK"][rank - 1]["SCORE"]);
		Assert.Equal(150, (int)DataControl.RankData["MY_DATA"]["SCORE"]);
	}

	[Fact]
	public void RankDataDropsRepeatedPicturesAndSetsMyId()
	{
		DataControl.RankData = JsonMapper.ToObject(@"{""MY_DATA"":{""FB_ID"":""me""},""MY_GLOBAL_RANK"":2,""MY_COUNTRY_RANK"":3,
			""GLOBAL_RANK"":[{""FB_ID"":""a""},{""FB_ID"":""0""},{""FB_ID"":""a""},{""FB_ID"":""me""},{""FB_ID"":""me""}],
			""COUNTRY_RANK"":[{""FB_ID"":""b""},{""FB_ID"":""b""}]}");
		JsonData global = DataControl.RankData["GLOBAL_RANK"];
		// Assigning RankData rewrites repeated ids other than the player's own to "0": global
		// a,0,a,me,me becomes a,0,0,me,me, and country b,b becomes b,0.
		Assert.Equal("a,0,0,me,me", string.Join(",", global[0]["FB_ID"], global[1]["FB_ID"], global[2]["FB_ID"], global[3]["FB_ID"], global[4]["FB_ID"]));
		Assert.Equal("0", DataControl.RankData["COUNTRY_RANK"][1]["FB_ID"].ToString());
		// SetMyFacebookID writes 42 into MY_DATA and into GLOBAL_RANK at index MY_GLOBAL_RANK - 1
		// = 1, replacing the "0" there; the first COUNTRY_RANK entry is untouched.
		DataControl.SetMyFacebookID("42");
		Assert.Equal("42", global[1]["FB_ID"].ToString());
		Assert.Equal("42", DataControl.RankData["MY_DATA"]["FB_ID"].ToString());
		Assert.Equal("b", DataControl.RankData["COUNTRY_RANK"][0]["FB_ID"].ToString());
	}

	[Fact]
	public void CountsReachTheServer()
	{
		long uid = Registered();
		// The server records the values it is sent: a character count of 2, a gacha count of 4 and
		// Tapjoy points adding up to 5 + 7 = 12.
		DataControl.SetUsableChar(3, true);
		DataControl.GachaCount = 4;
		NetworkControl.Send_Set_Tapjoy(uid.ToString(), 5);
		NetworkControl.Send_Set_Tapjoy(uid.ToString(), 7);
		EngineHost.Run(0.5f);
		Assert.Equal(2, Server.Count(uid, "set_char_count.php"));
		Assert.Equal(4, Server.Count(uid, "set_gacha_count.php"));
		Assert.Equal(12, Server.TapjoyPoints(uid));
	}

	[Fact]
	public void EventPollFillsCountsDownRepeatsAndClearsOnFailure()
	{
		// Three seconds left on the time event, so both the countdown and its end fit in a short
		// run.
		Server.TimeEventSeconds = 3;
		Registered();
		Until(() => DataControl.EventData != null);
		Assert.Equal(3, DataControl.EventTime);
		Assert.Equal(Server.GiftPoint.ToString(), DataControl.EventData["GIFT_EVENT"].ToString());
		// The timer drops one per game second and stops at 0; after 4.1 seconds it reads 0, not
		// -1.
		EngineHost.Run(1.1f);
		Assert.Equal(2, DataControl.EventTime);
		EngineHost.Run(3f);
		Assert.Equal(0, DataControl.EventTime);
		Environment.SetEnvironmentVariable("WWW_HOST", "127.0.0.1:" + FreePort());
		// With no server, up to 65 frames of ten game seconds each are allowed for a failed poll
		// to clear EventData; the loop ends as soon as it is null.
		for (int i = 0; i < 65 && DataControl.EventData != null; i++) EngineHost.Frame(10f);
		Assert.Null(DataControl.EventData);
		Environment.SetEnvironmentVariable("WWW_HOST", Host);
		// With the host pointing back at the server, a later poll fills EventData again within the
		// same bound.
		for (int i = 0; i < 65 && DataControl.EventData == null; i++) EngineHost.Frame(10f);
		Assert.NotNull(DataControl.EventData);
	}

	[Fact]
	public void AdIdIsSentOnceAndOnlyWithAUid()
	{
		// Without a uid, CheckAdsId sends nothing and IsRegistAdsId stays false.
		DataControl.CheckAdsId();
		EngineHost.Run(0.5f);
		Assert.False(DataControl.IsRegistAdsId);
		long uid = Registered();
		DataControl.CheckAdsId();
		Until(() => DataControl.IsRegistAdsId);
		Assert.Equal(PluginsControl.GetAdId(), Server.AdId(uid));
	}

	[Fact]
	public void OtherCallsGetTheServersAnswer()
	{
		Registered();
		string answers = "";
		Stopwatch watch = Stopwatch.StartNew();
		// A "damaged" receipt is rejected by the server; the failure callback must arrive within
		// five seconds of real time.
		NetworkControl.Send_Buy_Dog("GooglePlay", "p", "o", "damaged", "s", item => answers += "x,", () => answers += "damaged,");
		Until(() => answers == "damaged,");
		Assert.True(watch.Elapsed.TotalSeconds < 5);
		NetworkControl.Send_Get_Ad_Type(item => answers += item["AD_TYPE"] + ",");
		NetworkControl.Send_Buy_Dog("GooglePlay", "p", "o", "{\"productId\":\"p\",\"orderId\":\"o\"}", "s", item => answers += "buy,", () => answers += "x,");
		// An orderId in the receipt that differs from the one passed makes the server refuse.
		NetworkControl.Send_Buy_Dog("GooglePlay", "p", "o", "{\"productId\":\"p\",\"orderId\":\"other\"}", "s", item => answers += "x,", () => answers += "refused,");
		NetworkControl.Send_Buy_Dog_Ios("AppleAppStore", "receipt", item => answers += "ios,", null);
		NetworkControl.Send_Restore_Dog_Ios("AppleAppStore", "receipt", item => answers += "restore,");
		NetworkControl.Send_Facebook_Delete(item => answers += "delete,");
		// Seven answers each end with a comma, so Split gives 8 parts including the empty tail;
		// the order isn't fixed, hence Contains.
		Until(() => answers.Split(',').Length == 8);
		foreach (string answer in new[] { "FACEBOOK", "buy", "refused", "ios", "restore", "delete" }) Assert.Contains(answer + ",", answers);
	}

	[Fact]
	public void ErrorPaths()
	{
		int errors = 0;
		// Without a uid, the ranking call fails at once, before any frame runs.
		NetworkControl.Send_Get_Ranking(item => errors += 100, () => errors++);
		Assert.Equal(1, errors);
		Registered();
		// After registration, an empty iOS receipt fails only after frames have run.
		NetworkControl.Send_Buy_Dog_Ios("AppleAppStore", "", item => errors += 100, () => errors++);
		Until(() => errors == 2);

		// Encodes a body the way NetworkControl does and posts it straight to the server, which
		// registers a player.
		byte[] body = new NetworkControl().Encode("{\"OS\":\"0\"}".ToCharArray());
		string good = new HttpClient().PostAsync("http://" + Host + "/regist.php", new ByteArrayContent(body)).Result.Content.ReadAsStringAsync().Result;
		Assert.Contains("SUCCESS", good);
		body = new NetworkControl().Encode("{\"OS\":\"1\"}".ToCharArray());
		// Flipping the low bit of the second-to-last byte makes the server answer with a bare FAIL
		// result.
		body[body.Length - 2] ^= 1;
		string bad = new HttpClient().PostAsync("http://" + Host + "/regist.php", new ByteArrayContent(body)).Result.Content.ReadAsStringAsync().Result;
		Assert.Equal("{\"RESULT\":\"FAIL\"}", bad);
	}

	[Fact]
	public void PromotionPopupReportsTheClickAndCloses()
	{
		Registered();
		int results = 0;
		JalterenGameAds popup = Make<JalterenGameAds>("Popup");
		popup.gameAdsButton = Make<Button>("Button", popup.gameObject);
		popup.gameAdsButton.interactable = false;
		popup.overlay = new GameObject("Overlay");
		popup.urlLink = "https://example.com/game";
		popup.clickGameId = "game7";
		popup.resultDelegate = () => results++;
		// The button stays disabled through 0.4 seconds and is enabled by 0.6.
		EngineHost.Run(0.4f);
		Assert.False(popup.gameAdsButton.interactable);
		EngineHost.Run(0.2f);
		Assert.True(popup.gameAdsButton.interactable);
		// Logged captures console output, where the OpenURL call appears as a line.
		Assert.Contains("Application.OpenURL https://example.com/game", Logged(popup.OnClickAds));
		// The click is counted under clickGameId; one frame later the popup and its overlay are
		// destroyed and resultDelegate has run once.
		Until(() => Server.PromotionClicks.GetValueOrDefault("game7") == 1);
		EngineHost.Frame();
		Assert.True(results == 1 && popup == null && Find("Overlay") == null);

		popup = Make<JalterenGameAds>("Popup");
		popup.gameAdsButton = Make<Button>("Button", popup.gameObject);
		popup.resultDelegate = () => results++;
		// Closing without a click also runs resultDelegate and destroys the popup.
		popup.OnClickClose();
		EngineHost.Frame();
		Assert.True(results == 2 && popup == null);
	}
}
