/*
 * LoadAd disposes any earlier view through RemoveAdView first, so one AdView lives at a time; only
 * the load handler sets isLoad, so Show does nothing between a LoadAd or RemoveAdView and that
 * load.
 */
using UnityEngine;
using AudienceNetwork;

/// <summary>
/// The Facebook banner, at AdControl.bannerPid. The callback given to LoadAd runs once it has
/// loaded.
/// </summary>
public class FacebookBanner : MonoBehaviour
{
	public delegate void ResultDelegate();

	private AdView adView;
	private bool isLoad;
	private ResultDelegate resultDelegate;

	public bool IsUse()
	{
		return (adView != null && isLoad);
	}

	public void LoadAd(ResultDelegate _resultDelegate)
	{
		Debug.Log("FacebookBanner.LoadAd");
		RemoveAdView();
		resultDelegate = _resultDelegate;
		adView = new AdView(AdControl.bannerPid);
		adView.AdViewDidLoad = AdViewDidLoad;
		adView.AdViewDidFailWithError = AdViewDidFailWithError;
		adView.LoadAd();
	}

	public void Show()
	{
		if (IsUse())
		{
			Debug.Log("FacebookBanner.Show");
			adView.Show();
		}
	}

	public void RemoveAdView()
	{
		if (adView != null)
		{
			adView.Dispose();
			adView = null;
		}
		isLoad = false;
	}

	private void AdViewDidLoad()
	{
		isLoad = true;
		if (resultDelegate != null)
		{
			resultDelegate();
		}
	}

	/// <summary>
	/// A failure only logs: isLoad stays false and the saved callback does not run.
	/// </summary>
	private void AdViewDidFailWithError(string error)
	{
		Debug.Log("Banner failed to load with error: " + error);
	}
}
