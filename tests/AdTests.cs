/*
 * Checks AdControl, which picks between Facebook ads and an AdsManager fallback, by calling its
 * static methods, moving the engine on with EngineHost.Frame or Run, and then reading either the
 * console text that Logged captures or the components left under the AdControl object. The logged
 * call names show which network was asked to load or show an ad. Tests that switch adType to ADMOB
 * first call EngineHost.Clear and then Init again.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;

public class AdTests : GameTest
{
	/// <summary>
	/// Looks only at direct children of parent and skips children that have no FacebookNativeAd, so
	/// the list keeps the children's order.
	/// </summary>
	private static List<FacebookNativeAd> NativeAds(GameObject parent) => parent.transform.children
		.Select(child => child.gameObject.GetComponent<FacebookNativeAd>()).Where(ad => ad != null).ToList();

	[Fact]
	public void InitLoadsFacebookAdsShowsTheBannerAndMakesThreeNativeAds()
	{
		string log = Logged(() =>
		{
			AdControl.Init();
			EngineHost.Run(0.2f);
		});
		Assert.Contains("FacebookInterstitialAd.LoadAd", log);
		Assert.Contains("FacebookBanner.Show", log);
		List<FacebookNativeAd> ads = NativeAds(Find("AdControl"));
		// Each expected title is a placement id plus " title", listed as main, rank and game-over,
		// so this also fixes the order of the three native ads under AdControl.
		Assert.Equal(new[] { AdControl.nativePid, AdControl.nativePidByRank, AdControl.nativePidByGameOver }.Select(pid => pid + " title"), ads.Select(ad => ad.title.text));
		// A second Init logs nothing and the count stays three, so calling Init again adds no ads.
		Assert.Equal("", Logged(AdControl.Init));
		Assert.Equal(3, NativeAds(Find("AdControl")).Count);
	}

	[Fact]
	public void BannerFallsBackToAdmob()
	{
		AdControl.Init();
		// No frame has run yet, so the Facebook banner is not ready and the banner goes to
		// AdsManager; after one frame the Facebook banner is used instead.
		Assert.Contains("AdsManager.ShowBanner", Logged(AdControl.ShowBanner));
		EngineHost.Frame();
		string log = Logged(AdControl.ShowBanner);
		Assert.Contains("FacebookBanner.Show", log);
		Assert.DoesNotContain("AdsManager", log);

		EngineHost.Clear();
		AdControl.adType = "ADMOB";
		AdControl.Init();
		EngineHost.Frame();
		log = Logged(AdControl.ShowBanner);
		Assert.DoesNotContain("FacebookBanner", log);
		Assert.Contains("AdsManager.ShowBanner", log);
	}

	[Fact]
	public void InterstitialShowsEveryValueThCallAndFallsBack()
	{
		AdControl.Init();
		EngineHost.Frame();
		// With value 2, the call just after Init does not show. After ResetInterstitial the first
		// call is skipped and the second one shows.
		Assert.DoesNotContain("FacebookInterstitialAd.Show", Logged(() => AdControl.ShowInterstitial(2)));
		AdControl.ResetInterstitial();
		Assert.DoesNotContain("FacebookInterstitialAd.Show", Logged(() => AdControl.ShowInterstitial(2)));
		Assert.Contains("FacebookInterstitialAd.Show", Logged(() => AdControl.ShowInterstitial(2)));
		// Right after a Facebook interstitial has shown, the next one is reloaded and this call
		// falls back to AdsManager. One frame later the reloaded ad shows again, even with value
		// 0.
		string log = Logged(() => AdControl.ShowInterstitial(1));
		Assert.Contains("FacebookInterstitialAd.LoadAd", log);
		Assert.Contains("AdsManager.instance.ShowAdsGameOver", log);
		EngineHost.Frame();
		Assert.Contains("FacebookInterstitialAd.Show", Logged(() => AdControl.ShowInterstitial(0)));

		EngineHost.Clear();
		AdControl.adType = "ADMOB";
		AdControl.Init();
		EngineHost.Frame();
		// With ADMOB the first call shows, a second call in the same frame does not, and a call
		// after the next frame shows again.
		Assert.Contains("AdsManager.ShowAdsGameOver Show", Logged(() => AdControl.ShowInterstitial(1)));
		Assert.DoesNotContain("ShowAdsGameOver Show", Logged(() => AdControl.ShowInterstitial(1)));
		EngineHost.Frame();
		Assert.Contains("AdsManager.ShowAdsGameOver Show", Logged(() => AdControl.ShowInterstitial(1)));
	}

	[Fact]
	public void NativeAdsShowUnderTheirParentAndCloseOnePlacement()
	{
		AdControl.Init();
		GameObject parent = new GameObject("Parent");
		AdControl.ShowNative(parent.transform, new Vector3(0f, -100f, 0f));
		AdControl.ShowNativeByGameOver(parent.transform, new Vector3(0f, 50f, 0f));
		Assert.False(AdControl.IsUseNative());
		EngineHost.Run(0.2f);
		Assert.True(AdControl.IsUseNative() && AdControl.IsUseNativeByGameOver() && AdControl.IsUseNativeByRank());
		// The ad made by ShowNative comes first under parent and the game-over ad second, matching
		// the order of the calls.
		FacebookNativeAd main = NativeAds(parent)[0], gameOver = NativeAds(parent)[1];
		Assert.True(main.ad.activeSelf);
		Assert.Equal(new Vector3(0f, -100f, 0f), main.transform.localPosition);
		Assert.Equal("Install", main.callToAction.text);
		Assert.Equal(AdControl.nativePid + " social context", main.socialContext.text);
		Assert.Equal("cover/" + AdControl.nativePid, main.coverImage.sprite.name);
		Assert.Equal("icon/" + AdControl.nativePid, main.iconImage.sprite.name);
		Assert.Equal(new Vector3(0.8f, 0.8f, 0.8f), gameOver.transform.localScale);
		Assert.Equal(new Vector3(1f, 1f, 1f), main.transform.localScale);

		AdControl.CloseNative();
		EngineHost.Frame();
		// CloseNative destroys only the main placement. The sum of ads under AdControl and parent
		// stays three, while RemoveAd clears all of them and leaves the banner unused.
		Assert.True(main == null && gameOver != null);
		Assert.Equal(3, NativeAds(Find("AdControl")).Count + NativeAds(parent).Count);
		AdControl.RemoveAd();
		EngineHost.Frame();
		Assert.Empty(NativeAds(parent).Concat(NativeAds(Find("AdControl"))));
		Assert.False(Find("AdControl").GetComponent<FacebookBanner>().IsUse());
	}

	[Fact]
	public void FailedLoadsLeaveTheAdsUnused()
	{
		string[] pids = { AdControl.bannerPid, AdControl.interstitialPid, AdControl.nativePid };
		// Empty placement ids make each load fail. The ids are static, so finally restores them
		// for the tests that follow.
		AdControl.bannerPid = AdControl.interstitialPid = AdControl.nativePid = "";
		try
		{
			string log = Logged(() =>
			{
				AdControl.Init();
				EngineHost.Run(0.2f);
				AdControl.ShowBanner();
				AdControl.ShowInterstitial(1);
				AdControl.ShowNative(new GameObject("Parent").transform, new Vector3(0f, 0f, 0f));
			});
			Assert.Contains("Banner failed to load with error", log);
			Assert.Contains("Interstitial ad failed to load with error", log);
			Assert.Contains("Native ad failed to load with error", log);
			Assert.False(AdControl.IsUseNative());
			// The rank placement keeps its own id, which is not blanked here, so it still counts
			// as in use.
			Assert.True(AdControl.IsUseNativeByRank());
		}
		finally
		{
			(AdControl.bannerPid, AdControl.interstitialPid, AdControl.nativePid) = (pids[0], pids[1], pids[2]);
		}
	}
}
