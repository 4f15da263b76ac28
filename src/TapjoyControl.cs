using UnityEngine;
using TapjoyUnity;

/// <summary>
/// Tapjoy's offerwall points: connects, credits the balance once by spending all of it, and shows
/// the offerwall.
/// </summary>
public class TapjoyControl {
	public delegate void InitDelegate(bool result);
	public delegate void PointDelegate(int point);
	public delegate void ShowDelegate();

	private static PointDelegate pointDelegate;
	private static ShowDelegate showDelegate;
	private static int spendPoint;

	static TapjoyControl() {
		Tapjoy.OnGetCurrencyBalanceResponse += OnGetCurrencyBalance;
		Tapjoy.OnSpendCurrencyResponse += OnSpendCurrency;
		TJPlacement.OnContentDismiss += OnContentEnd;
		TJPlacement.OnRequestFailure += (placement, error) => OnContentEnd (placement);
	}

	public static void Init(InitDelegate callback) {
		Debug.Log ("TapjoyControl.Init");
		Tapjoy.Connect ();
		callback (Tapjoy.IsConnected);
	}

	/// <summary>
	/// Reads the balance and spends all of it; the callback gets the amount spent.
	/// </summary>
	public static void GetPoint(PointDelegate callback) {
		pointDelegate = callback;
		Tapjoy.GetCurrencyBalance ();
	}

	/// <summary>
	/// Opens the offerwall; the callback runs when it closes or fails to open.
	/// </summary>
	public static void Show(ShowDelegate callback) {
		Debug.Log ("TapjoyControl.Show");
		showDelegate = callback;
		TJPlacement.CreatePlacement ("Offerwall").ShowContent ();
	}

	private static void OnGetCurrencyBalance(string currencyName, int balance) {
		if (balance > 0) {
			spendPoint = balance;
			Tapjoy.SpendCurrency (balance);
		} else {
			EndGetPoint (0);
		}
	}

	private static void OnSpendCurrency(string currencyName, int balance) {
		EndGetPoint (spendPoint);
	}

	private static void EndGetPoint(int point) {
		PointDelegate callback = pointDelegate;
		pointDelegate = null;
		if (callback != null) {
			callback (point);
		}
	}

	private static void OnContentEnd(TJPlacement placement) {
		ShowDelegate callback = showDelegate;
		showDelegate = null;
		if (callback != null) {
			callback ();
		}
	}
}
