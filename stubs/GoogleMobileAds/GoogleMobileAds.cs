// Stand-in for the AdMob SDK (not its code): no ad server here. A load answers on a later frame:
// it fills, or fails for an empty ad unit id. Showing only keeps the state; there is no screen.
using UnityEngine;

namespace GoogleMobileAds.Api
{
	public enum AdPosition
	{
		Bottom
	}

	public class AdSize
	{
		public static readonly AdSize Banner = new AdSize();
	}

	public class AdRequest
	{
		public class Builder
		{
			public AdRequest Build() => new AdRequest();
		}
	}

	public class BannerView
	{
		private readonly string adUnitId;
		private bool isLoaded;
		private bool isShown;

		public BannerView(string adUnitId, AdSize adSize, AdPosition position)
		{
			this.adUnitId = adUnitId;
		}

		public void LoadAd(AdRequest request) => EngineHost.Later(() => isLoaded = adUnitId.Length > 0);

		public void Show() => isShown = true;
	}

	public class InterstitialAd
	{
		private readonly string adUnitId;
		private bool isLoaded;

		public InterstitialAd(string adUnitId)
		{
			this.adUnitId = adUnitId;
		}

		public void LoadAd(AdRequest request) => EngineHost.Later(() => isLoaded = adUnitId.Length > 0);

		public bool IsLoaded() => isLoaded;

		public void Show() => isLoaded = false;
	}
}
