// Stand-in for the Tapjoy SDK (not its code): no Tapjoy server here. It connects, keeps the user
// id and the tracked purchases, and holds a currency balance that starts at 0 and that only an
// award raises. The offerwall placement opens once connected, and closes at once, as if the user left it.
using System;
using System.Collections.Generic;

namespace TapjoyUnity
{
	public static class Tapjoy
	{
		public static readonly List<string> TrackedPurchases = new List<string>();
		private static int balance;

		public static bool IsConnected { get; private set; }
		public static string UserId { get; private set; }

		public static event Action<string, int> OnGetCurrencyBalanceResponse;
		public static event Action<string, int> OnSpendCurrencyResponse;

		public static void Connect() => IsConnected = true;

		public static void SetUserID(string userId) => UserId = userId;

		public static void TrackPurchase(string productId, string currencyCode, double productPrice, string campaignId) => TrackedPurchases.Add(productId);

		public static void GetCurrencyBalance() => OnGetCurrencyBalanceResponse?.Invoke("points", balance);

		public static void SpendCurrency(int amount)
		{
			balance -= Math.Min(amount, balance);
			OnSpendCurrencyResponse?.Invoke("points", balance);
		}

		public static void AwardCurrency(int amount) => balance += amount;
	}

	public class TJPlacement
	{
		public static event Action<TJPlacement> OnContentShow;
		public static event Action<TJPlacement> OnContentDismiss;
		public static event Action<TJPlacement, string> OnRequestFailure;

		public string Name { get; }

		private TJPlacement(string name)
		{
			Name = name;
		}

		public static TJPlacement CreatePlacement(string name) => new TJPlacement(name);

		public void ShowContent()
		{
			if (!Tapjoy.IsConnected)
			{
				OnRequestFailure?.Invoke(this, "Tapjoy is not connected");
				return;
			}
			OnContentShow?.Invoke(this);
			OnContentDismiss?.Invoke(this);
		}
	}
}
