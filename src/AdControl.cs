/*
 * Routes every ad request in the game through one instance reached by the private Inst property.
 * Init must run first: InitData sets isInit, builds either the Facebook banner and interstitial
 * components or the AdMob manager according to adType, and then creates three native ad objects.
 * The static Show methods take the FACEBOOK path and fall back to AdsManager when a Facebook ad is
 * missing or not ready. Each native slot follows a create, show, then remove-and-recreate cycle
 * that its Close method drives.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

public class AdControl  : MonoBehaviour {

	private FacebookBanner facebookBanner;
	private FacebookInterstitialAd facebookInterstitialAd;
	private FacebookNativeAd facebookNativeAd;
	private FacebookNativeAd facebookNativeAdByRank;
	private FacebookNativeAd facebookNativeAdByGameOver;
	private GameObject admobManager;
	private bool isInit;


	/// <summary>
	/// 실제 사용할 광고로 바꿔주세요.
	/// </summary>
	public static string bannerPid = "YOUR_BANNER_PLACEMENT_ID";
	public static string interstitialPid = "YOUR_INTERSTITIAL_PLACEMENT_ID";
	public static string nativePid = "YOUR_NATIVE_PLACEMENT_ID";
	public static string nativePidByRank = "YOUR_NATIVE_RANK_PLACEMENT_ID";
	public static string nativePidByGameOver = "YOUR_NATIVE_GAMEOVER_PLACEMENT_ID";



	/// <summary>
	/// This is assigned only inside Inst, which takes lockObj and checks for null a second time, so
	/// that getter creates at most one instance.
	/// </summary>
	private static AdControl inst = null;
	private static System.Object lockObj = new System.Object();

	/// <summary>
	/// Any value other than FACEBOOK sends banners and interstitials straight to the AdMob path,
	/// and InitData then skips the Facebook components.
	/// </summary>
	public static string adType = "FACEBOOK";

	public static void Init() {
		Inst.InitData();
	}
	/// <summary>
	/// The native slots are destroyed and their fields nulled. The banner and interstitial only get
	/// RemoveAdView and keep their components, so later Show calls can still reach them.
	/// </summary>
	public static void RemoveAd() {
		if (Inst.facebookNativeAd != null) {
			Inst.RemoveNativeAd();
		}
		if(Inst.facebookNativeAdByRank != null){
			Inst.RemoveNativeAdByRank();
		}
		if(Inst.facebookNativeAdByGameOver != null){
			Inst.RemoveNativeAdByGameOver();
		}
						
		if (Inst.facebookBanner != null) {
			Inst.facebookBanner.RemoveAdView ();
		}
		if (Inst.facebookInterstitialAd != null) {
			Inst.facebookInterstitialAd.RemoveAdView ();
		}
	}


	public static void ShowBanner(){
		switch (adType) {
		case "FACEBOOK":
  Inst.ShowBannerFacebook ();
			break;
		default:
  Inst.ShowBannerAdmob ();
			break;
		}
	}
	public static void ShowInterstitial(int value){
		switch (adType) {
		case "FACEBOOK":
			Inst.ShowInterstitialFacebook (value);
			break;
		default:
			Inst.ShowInterstitialAdMob (value);
			break;
		}
	}
	public static void ResetInterstitial(){
  switch (adType) {
  case "FACEBOOK":
   Inst.facebookInterstitialAd.Reset ();
   break;
  }
	}
	public static void ShowNative(Transform parentTr, Vector3 pos){
		if (Inst.facebookNativeAd != null) {
			// localPosition is set before SetParent. Because worldPositionStays is false, the
			// local values are kept, so pos ends up relative to parentTr. Nothing happens while
			// the slot is empty.
			Inst.facebookNativeAd.transform.localPosition = pos;
			Inst.facebookNativeAd.transform.SetParent (parentTr, false);
			Inst.facebookNativeAd.Show ();
		}
	}
	/// <summary>
	/// Recreating right after removal leaves a fresh, unshown object in the slot for the next
	/// ShowNative.
	/// </summary>
	public static void CloseNative(){
		Inst.RemoveNativeAd();
		Inst.MakeNativeAd();
	}
	public static bool IsUseNative(){
		if (Inst.facebookNativeAd == null) {
			return false;
		}
		return Inst.facebookNativeAd.IsUse ();
	}


	// 랭킹 광고
	public static void ShowNativeByRank(Transform parentTr, Vector3 pos){
		if (Inst.facebookNativeAdByRank != null) {
			Inst.facebookNativeAdByRank.transform.localPosition = pos;
			Inst.facebookNativeAdByRank.transform.SetParent (parentTr, false);
			Inst.facebookNativeAdByRank.Show ();
		}
	}

	public static void CloseNativeByRank(){
		Inst.RemoveNativeAdByRank();
		Inst.MakeNativeAdByRank();
	}
	public static bool IsUseNativeByRank(){
		if (Inst.facebookNativeAdByRank == null) {
			return false;
		}
		return Inst.facebookNativeAdByRank.IsUse ();
	}

	// 게임오버 광고
	public static void ShowNativeByGameOver(Transform parentTr, Vector3 pos){
		if (Inst.facebookNativeAdByGameOver != null) {
			Inst.facebookNativeAdByGameOver.transform.localPosition = pos;
   
   // Only the game-over ad is shrunk, to 80 percent on every axis, before it is reparented.
   Inst.facebookNativeAdByGameOver.transform.localScale = new Vector3(0.8f, 0.8f, 0.8f);
   
			Inst.facebookNativeAdByGameOver.transform.SetParent (parentTr, false);
			Inst.facebookNativeAdByGameOver.Show ();
		}
	}

	public static void CloseNativeByGameOver(){
		Inst.RemoveNativeAdByGameOver();
		Inst.MakeNativeAdByGameOver();
	}
	public static bool IsUseNativeByGameOver(){
		if (Inst.facebookNativeAdByGameOver == null) {
			return false;
		}
		return Inst.facebookNativeAdByGameOver.IsUse ();
	}

	private void InitData(){
		if (isInit == false) {
			Debug.Log("AdControl.InitData");
			// isInit is set before the switch because InitDataFacebook and InitDataAdmob do
			// nothing unless it is already true.
			isInit = true;
			
			switch (adType) {
			case "FACEBOOK":
  InitDataFacebook ();
				break;
			default:
				InitDataAdmob ();
				break;
			}
			// The native slots are made whatever adType is, always from the Facebook native prefab
			// and placement ids.
			MakeNativeAd ();
			MakeNativeAdByRank ();
			MakeNativeAdByGameOver ();
		}
	}
	

	private void InitDataFacebook(){
		if (isInit) {
			Debug.Log("AdControl.InitDataFacebook");
			
			if (facebookBanner == null) {
				facebookBanner = this.gameObject.AddComponent<FacebookBanner> ();
				// ShowBanner is handed to LoadAd as its argument. Components are added only while
				// the fields are empty, so repeated calls do not stack duplicates.
				facebookBanner.LoadAd (ShowBanner);
			}
			if (facebookInterstitialAd == null) {
				facebookInterstitialAd = this.gameObject.AddComponent<FacebookInterstitialAd> ();
				facebookInterstitialAd.LoadAd ();
			}
		}
	}
	private void InitDataAdmob(){
		if (isInit) {
			Debug.Log("AdControl.InitDataAdmob");
			if (admobManager == null) {
				admobManager = PrefabControl.MakeAdmob (this.transform);
			}
		}
	}



	private void MakeNativeAd(){// 네이티브 배너 추가
		Debug.Log ("AdControl.MakeNativeAd");
		if (facebookNativeAd == null) {
			// All three slots come from the same prefab and differ only in the placement id given
			// to SetNativePid.
			facebookNativeAd = PrefabControl.MakeNativeAd (transform).GetComponent<FacebookNativeAd> ();
			facebookNativeAd.SetNativePid (nativePid);
		}
	}
	private void RemoveNativeAd(){
		Debug.Log ("AdControl.RemoveNativeAd");
		if(facebookNativeAd != null) {
			// Remove runs on the ad before its GameObject is removed. The field is then nulled so
			// that MakeNativeAd creates a new one.
			facebookNativeAd.Remove ();
			PrefabControl.RemoveObject (facebookNativeAd.gameObject);
			facebookNativeAd = null;
		}
	}

	// 네이티브 배너 랭킹 추가
	private void MakeNativeAdByRank(){
		Debug.Log ("AdControl.MakeNativeAdByRank");
		if (facebookNativeAdByRank == null) {
			facebookNativeAdByRank = PrefabControl.MakeNativeAd (transform).GetComponent<FacebookNativeAd> ();
			facebookNativeAdByRank.SetNativePid (nativePidByRank);
		}
	}

	private void RemoveNativeAdByRank(){
		Debug.Log ("AdControl.RemoveNativeAdByRank");
		if(facebookNativeAdByRank != null) {
			facebookNativeAdByRank.Remove ();
			PrefabControl.RemoveObject (facebookNativeAdByRank.gameObject);
			facebookNativeAdByRank = null;
		}
	}

	// 네이티브 배너 게임오버 추가
	private void MakeNativeAdByGameOver(){
		Debug.Log ("AdControl.MakeNativeAdByGameOver");
		if (facebookNativeAdByGameOver == null) {
			facebookNativeAdByGameOver = PrefabControl.MakeNativeAd (transform).GetComponent<FacebookNativeAd> ();
			facebookNativeAdByGameOver.SetNativePid (nativePidByGameOver);
		}
	}
	
	private void RemoveNativeAdByGameOver(){
		Debug.Log ("AdControl.RemoveNativeAdByGameOver");
		if(facebookNativeAdByGameOver != null) {
			facebookNativeAdByGameOver.Remove ();
			PrefabControl.RemoveObject (facebookNativeAdByGameOver.gameObject);
			facebookNativeAdByGameOver = null;
		}
	}

	private void ShowBannerFacebook(){
		Debug.Log("AdControl.ShowBannerFacebook");

		// Falls back to AdMob when the banner was never created, for example when adType is not
		// FACEBOOK, or when IsUse reports it is not ready.
		if (facebookBanner != null && facebookBanner.IsUse()) {
			facebookBanner.Show();
			return;
		}
		
		ShowBannerAdmob();
	}
	private void ShowBannerAdmob(){
		Debug.Log("AdControl.ShowBannerAdmob");
		// InitDataAdmob is tried lazily here but does nothing before Init has run.
		// AdsManager.instance is checked for null before it is used.
		if(admobManager == null){
			InitDataAdmob();
		}
		if(AdsManager.instance != null) {
			Debug.Log("AdControl.ShowBannerAdmob AdsManager.instance.ShowBanner");
			AdsManager.instance.ShowBanner();
		}
	}
	private void ShowInterstitialFacebook(int value){
		Debug.Log("AdControl.ShowInterstitialFacebook");
		if (facebookInterstitialAd != null) {
			if(facebookInterstitialAd.IsUse()){
				Debug.Log("AdControl.ShowInterstitialFacebook ShowValue");
				facebookInterstitialAd.ShowValue(value);
				return;
			}
			else{
				Debug.Log("AdControl.ShowInterstitialFacebook LoadAd");
				// When the interstitial is not ready, a new load is requested and AdMob serves
				// this call instead. A later call can use the Facebook ad once it has loaded.
				facebookInterstitialAd.LoadAd();
			}
		}
		ShowInterstitialAdMob (value);
	}
	private void ShowInterstitialAdMob(int value){
		Debug.Log("AdControl.ShowInterstitialAdMob");
		if(admobManager == null){
			InitDataAdmob();
		}

		if(AdsManager.instance != null) {
			AdsManager.instance.ShowAdsGameOver(value);
			Debug.Log("AdControl.ShowInterstitialAdMob AdsManager.instance.ShowAdsGameOver");
		}
	}
	private static AdControl Inst {
		get {
			if (inst == null) {
				lock (lockObj) {
					if (inst == null) {
						// Inst only creates the object through Factory and does not call InitData,
						// so Init must be called before any ads exist.
						inst = Factory.MakeAdControlDontDestroy ();
					}
				}
			}
			return inst;
		}
	}
}
