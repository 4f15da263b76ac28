// Stand-in for the Audience Network SDK (not its code): no ad server here. A load answers on a
// later frame: it fills with content made from the placement id, or fails for an empty one.
// Showing only keeps the state; there is no screen.
using System;
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

namespace AudienceNetwork
{
	public abstract class StandInAd : IDisposable
	{
		protected readonly string placementId;
		protected bool isLoaded;
		protected bool isShown;
		private bool isDisposed;

		protected StandInAd(string placementId)
		{
			this.placementId = placementId;
		}

		protected void Load(Action didLoad, Action<string> didFail)
		{
			EngineHost.Later(() =>
			{
				if (isDisposed) return;
				if (string.IsNullOrEmpty(placementId))
				{
					didFail?.Invoke("No fill: empty placement id");
					return;
				}
				isLoaded = true;
				Fill();
				didLoad?.Invoke();
			});
		}

		protected virtual void Fill()
		{
		}

		public void Dispose()
		{
			isDisposed = true;
			isLoaded = false;
		}
	}

	public class NativeAd : StandInAd
	{
		public Action NativeAdDidLoad;
		public Action<string> NativeAdDidFailWithError;
		public Action NativeAdWillLogImpression;

		public NativeAd(string placementId) : base(placementId)
		{
		}

		public string Title { get; private set; }
		public string SocialContext { get; private set; }
		public string CallToAction { get; private set; }
		public string IconImageURL { get; private set; }
		public string CoverImageURL { get; private set; }
		public Sprite IconImage { get; private set; }
		public Sprite CoverImage { get; private set; }

		/// <summary>
		/// Nothing is registered here, so no impression or click is tracked, unlike the Audience
		/// Network SDK, which tracks them through this object and these buttons.
		/// </summary>
		public void RegisterGameObjectForImpression(GameObject gameObject, Button[] clickableButtons)
		{
		}

		public void LoadAd() => Load(() =>
		{
			NativeAdDidLoad?.Invoke();
			// The impression callback fires right after the load, unlike the Audience Network SDK,
			// which fires it only once the ad is seen on screen.
			NativeAdWillLogImpression?.Invoke();
		}, NativeAdDidFailWithError);

		protected override void Fill()
		{
			Title = placementId + " title";
			SocialContext = placementId + " social context";
			CallToAction = "Install";
			IconImageURL = "icon/" + placementId;
			CoverImageURL = "cover/" + placementId;
		}

		// The images arrive a frame later, as a download would.
		public IEnumerator LoadIconImage(string url)
		{
			yield return null;
			IconImage = new Sprite { name = url };
		}

		public IEnumerator LoadCoverImage(string url)
		{
			yield return null;
			CoverImage = new Sprite { name = url };
		}
	}

	public class AdView : StandInAd
	{
		public Action AdViewDidLoad;
		public Action<string> AdViewDidFailWithError;

		public AdView(string placementId) : base(placementId)
		{
		}

		public void LoadAd() => Load(AdViewDidLoad, AdViewDidFailWithError);

		public bool Show() => isShown = isLoaded;
	}

	public class InterstitialAd : StandInAd
	{
		public Action InterstitialAdDidLoad;
		public Action<string> InterstitialAdDidFailWithError;

		public InterstitialAd(string placementId) : base(placementId)
		{
		}

		public void LoadAd() => Load(InterstitialAdDidLoad, InterstitialAdDidFailWithError);

		public bool Show() => isShown = isLoaded;
	}
}
