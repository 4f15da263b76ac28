using UnityEngine;
using AudienceNetwork;

/// <summary>
/// The Facebook interstitial, at AdControl.interstitialPid. It is usable once loaded and until
/// shown; AdControl loads it again.
/// </summary>
public class FacebookInterstitialAd : MonoBehaviour
{
	private InterstitialAd interstitialAd;
	private bool isLoad;
	private int showCount;

	public bool IsUse()
	{
		return (interstitialAd != null && isLoad);
	}

	public void LoadAd()
	{
		Debug.Log("FacebookInterstitialAd.LoadAd");
		RemoveAdView();
		interstitialAd = new InterstitialAd(AdControl.interstitialPid);
		interstitialAd.InterstitialAdDidLoad = InterstitialAdDidLoad;
		interstitialAd.InterstitialAdDidFailWithError = InterstitialAdDidFailWithError;
		interstitialAd.LoadAd();
	}

	/// <summary>
	/// Shows the ad on every value-th call (1 or less: every call).
	/// </summary>
	public void ShowValue(int value)
	{
		showCount++;
		if (IsUse() && (value <= 1 || showCount % value == 0))
		{
			Debug.Log("FacebookInterstitialAd.Show");
			interstitialAd.Show();
			isLoad = false;
		}
	}

	public void Reset()
	{
		showCount = 0;
	}

	public void RemoveAdView()
	{
		if (interstitialAd != null)
		{
			interstitialAd.Dispose();
			interstitialAd = null;
		}
		isLoad = false;
	}

	private void InterstitialAdDidLoad()
	{
		isLoad = true;
	}

	private void InterstitialAdDidFailWithError(string error)
	{
		Debug.Log("Interstitial ad failed to load with error: " + error);
	}
}
