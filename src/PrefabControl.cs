using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Builds the game's prefabs in code, each in its plainest working form, under the given parent.
/// </summary>
public class PrefabControl {

	// Seconds a notice stays on screen.
	private const float noticeTime = 1.5f;

	// Covers the screen and blocks touches under it.
	public static GameObject MakeOverlay(Transform parent) {
		GameObject go = Make ("Overlay", parent);
		go.AddComponent<Image> ();
		return go;
	}

	public static GameObject MakeNoticeText(Transform parent) {
		return MakeNotice ("NoticeText", parent);
	}

	public static GameObject MakeNoticePoint(Transform parent) {
		return MakeNotice ("NoticePoint", parent);
	}

	public static void RemoveObject(GameObject go) {
		Object.Destroy (go);
	}

	// The native ad's view: hidden until shown, with its texts, images and call-to-action button.
	public static GameObject MakeNativeAd(Transform parent) {
		GameObject go = Make ("NativeAd", parent);
		go.AddComponent<CanvasRenderer> ();
		GameObject ad = Make ("Ad", go.transform);
		ad.SetActive (false);
		GameObject button = Make ("CallToActionButton", ad.transform);

		FacebookNativeAd nativeAd = go.AddComponent<FacebookNativeAd> ();
		nativeAd.ad = ad;
		nativeAd.title = Make ("Title", ad.transform).AddComponent<Text> ();
		nativeAd.socialContext = Make ("SocialContext", ad.transform).AddComponent<Text> ();
		nativeAd.coverImage = Make ("CoverImage", ad.transform).AddComponent<Image> ();
		nativeAd.iconImage = Make ("IconImage", ad.transform).AddComponent<Image> ();
		nativeAd.callToActionButton = button.AddComponent<Button> ();
		nativeAd.callToAction = Make ("CallToAction", button.transform).AddComponent<Text> ();
		return go;
	}

	public static GameObject MakeAdmob(Transform parent) {
		GameObject go = Make ("AdmobManager", parent);
		go.AddComponent<AdsManager> ();
		return go;
	}

	// An object with a child Text, removed after noticeTime seconds.
	private static GameObject MakeNotice(string name, Transform parent) {
		GameObject go = Make (name, parent);
		go.AddComponent<DestroyTime> ().fTime = noticeTime;
		Make ("Text", go.transform).AddComponent<Text> ();
		return go;
	}

	private static GameObject Make(string name, Transform parent) {
		GameObject go = new GameObject (name, typeof(RectTransform));
		go.transform.SetParent (parent, false);
		return go;
	}
}
