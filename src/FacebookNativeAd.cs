/*
 * Loads one Audience Network native ad into a Unity UI panel and activates the panel once the ad
 * has loaded and Show has been called, in either order. Start creates and loads the ad, the load
 * callback fills the texts and starts the image downloads, and OnGUI copies the sprites into the
 * images. SetNativePid must run before Start, because Make reads pid only when it creates the ad.
 */
using UnityEngine;
using AudienceNetwork;
using UnityEngine.UI;

[RequireComponent(typeof(CanvasRenderer))]
[RequireComponent(typeof(RectTransform))]
public class FacebookNativeAd : MonoBehaviour
{
    public GameObject ad;

    [Header("Text:")]
    public Text title;
    public Text socialContext;

    [Header("Images:")]
    public Image coverImage;
    public Image iconImage;

    [Header("Buttons:")]
    public Text callToAction;
    public Button callToActionButton;

    private NativeAd adView;

    private bool isLoad;
	private bool isShow;
    private string pid = string.Empty;

	public bool IsUse()
	{
		return (adView != null && isLoad);
	}

    public void SetNativePid(string _pid)
    {
        this.pid = _pid;
    }

	// Use this for initialization
	void Start ()
    {
		Make();
	}

	void Make()
	{
		// Keeps a repeated call from creating a second ad.
		if (adView == null)
		{
			adView = new NativeAd(pid);
			//Passing the clickable elements lets the SDK automatically handle clicks.
			adView.RegisterGameObjectForImpression(gameObject, new Button[]{ callToActionButton } );

			//Wire up the event handlers.
			adView.NativeAdDidLoad = NativeAdDidLoad;
			adView.NativeAdDidFailWithError = NativeAdDidFailWithError;
			adView.NativeAdWillLogImpression = NativeAdWillLogImpression;

			adView.LoadAd ();
		}
	}

	public void Show()
	{
        // Recorded even before loading, so NativeAdDidLoad can show the panel later.
        isShow = true;
		if (adView != null && isLoad)
		{
            ad.SetActive (true);
		}
	}

	public void Remove()
	{
		if (adView != null)
		{
			adView.Dispose ();
			// Nulling it stops OnGUI and IsUse from touching the disposed ad.
			adView = null;
		}
	}

	private void NativeAdDidLoad()
	{		
        // Images arrive later through coroutines, so OnGUI assigns the sprites on later passes.
        StartCoroutine (adView.LoadIconImage (adView.IconImageURL));
        StartCoroutine (adView.LoadCoverImage (adView.CoverImageURL));

        title.text = adView.Title;
        socialContext.text = adView.SocialContext;
        callToAction.text = adView.CallToAction;

		isLoad = true;

		if( isShow )
		{
			Show();
		}
	}

	private void NativeAdDidFailWithError(string error)
	{
		Debug.Log("Native ad failed to load with error: " + error);
	}

	private void NativeAdWillLogImpression()
	{
	}

	private void OnGUI()
	{
		if (adView != null)
		{
            coverImage.sprite = adView.CoverImage;
            iconImage.sprite = adView.IconImage;
		}
	}
}
