using UnityEngine;
using GoogleMobileAds.Api;

/// <summary>
/// The AdMob fallback on the AdMob prefab: a banner made on first need and an interstitial that is
/// loaded again after each show.
/// </summary>
public class AdsManager : MonoBehaviour
{
	public static AdsManager instance;

	/// <summary>
	/// 실제 사용할 광고로 바꿔주세요.
	/// </summary>
	public static string bannerUnitId = "YOUR_ADMOB_BANNER_ID";
	public static string interstitialUnitId = "YOUR_ADMOB_INTERSTITIAL_ID";

	private BannerView bannerView;
	private InterstitialAd interstitial;
	private int showCount;

	void Awake()
	{
		instance = this;
		RequestInterstitial();
	}

	public void ShowBanner()
	{
		Debug.Log("AdsManager.ShowBanner");
		if (bannerView == null)
		{
			bannerView = new BannerView(bannerUnitId, AdSize.Banner, AdPosition.Bottom);
			bannerView.LoadAd(new AdRequest.Builder().Build());
		}
		bannerView.Show();
	}

	/// <summary>
	/// Shows the interstitial on every value-th call (1 or less: every call) when it has loaded.
	/// </summary>
	public void ShowAdsGameOver(int value)
	{
		showCount++;
		if (interstitial.IsLoaded() && (value <= 1 || showCount % value == 0))
		{
			Debug.Log("AdsManager.ShowAdsGameOver Show");
			interstitial.Show();
			RequestInterstitial();
		}
	}

	private void RequestInterstitial()
	{
		interstitial = new InterstitialAd(interstitialUnitId);
		interstitial.LoadAd(new AdRequest.Builder().Build());
	}
}
