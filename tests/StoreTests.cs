/*
 * Checks in-app purchases and the point shop: store setup, character and point-pack purchases,
 * restore on Apple only, Tapjoy currency crediting, and the BuyPoint shop's layout, timer, event
 * claims and close. StoreReady initializes IapControl and runs a frame, and it comes before each
 * purchase. UnityPurchasing.TestPays decides whether a purchase is paid, and LocalizedPrices is
 * read during initialization, which is why tests clear it right after. MakeShop wires a BuyPoint
 * with its texts and an overlay under a new canvas, then runs a frame so the shop lays itself out.
 */
using System.Linq;
using LitJson;
using TapjoyUnity;
using UnityEngine;
using UnityEngine.Purchasing;
using UnityEngine.UI;
using Xunit;

public class StoreTests : GameTest
{
	private static void StoreReady()
	{
		IapControl.Init();
		EngineHost.Frame();
	}

	[Fact]
	public void StoreSetUpFindsPacksBySlotName()
	{
		// Before setup, no price is known for any slot.
		Assert.Null(IapControl.GetLocalizePrice("slot2"));
		UnityPurchasing.LocalizedPrices[IapControl.productPointPrefix + "slot2"] = "5,900 won";
		StoreReady();
		UnityPurchasing.LocalizedPrices.Clear();
		// The slot lookup ignores case; slot1 and slot9 give null.
		Assert.Equal("5,900 won", IapControl.GetLocalizePrice("SLOT2"));
		Assert.Null(IapControl.GetLocalizePrice("slot1"));
		Assert.Null(IapControl.GetLocalizePrice("slot9"));
	}

	[Fact]
	public void BuyDogBuysThatCharactersProduct()
	{
		StoreReady();
		string bought = null;
		bool paid = true;
		// ok reports payment; args may be null, so the product id is read with ?. .
		IapControl.ResultDelegate result = (ok, args) => { paid = ok; bought = args?.purchasedProduct.definition.id; };
		IapControl.BuyDog(1, result);
		// Without TestPays the purchase fails and the callback sets paid to false before BuyDog
		// returns.
		Assert.False(paid);
		UnityPurchasing.TestPays = true;
		// Character 1 and characters 5 to 15 each have a product named productDogPrefix plus the
		// lowercased character name, and GetCharacterIndex maps that id back to the index.
		foreach (int index in new[] { 1 }.Concat(Enumerable.Range(5, 11)))
		{
			IapControl.BuyDog(index, result);
			Assert.True(paid);
			Assert.Equal(IapControl.productDogPrefix + DataControl.GetNameChar(index).ToLower(), bought);
			Assert.Equal(index, DataControl.GetCharacterIndex(bought));
		}
		IapControl.SendTapjoyPurchaseResult();
		// The Tapjoy report uses the last purchase, character 15's product, tracked as
		// buydog_coon.
		Assert.Equal("buydog_coon", Tapjoy.TrackedPurchases.Last());
		bought = null;
		// Characters 0, 2 and 3 yield no product id.
		foreach (int index in new[] { 0, 2, 3 }) IapControl.BuyDog(index, result);
		Assert.Null(bought);
	}

	[Fact]
	public void RestoreEndsOffAppleAndRunsRestoreOnApple()
	{
		StoreReady();
		int ended = 0;
		// Off Apple, Restore logs "Not supported" and still calls the end callback; on iPhone it
		// starts a restore and calls it too, so the count is two.
		Assert.Contains("Not supported", Logged(() => IapControl.Restore(null, () => ended++)));
		Application.platform = RuntimePlatform.IPhonePlayer;
		Assert.Contains("RestorePurchases started", Logged(() => IapControl.Restore(null, () => ended++)));
		Assert.Equal(2, ended);
	}

	private static BuyPoint MakeShop()
	{
		GameObject canvas = new GameObject("Canvas");
		BuyPoint shop = Make<BuyPoint>("Shop", canvas);
		shop.bgRtr = (RectTransform)Make<Text>("Bg", shop.gameObject).transform;
		shop.giftEventSlot = Make<Text>("Gift", shop.gameObject).transform;
		shop.specialEventSlot = Make<Text>("Special", shop.gameObject).transform;
		shop.fixSlotsTr = shop.titleTr = shop.transform;
		shop.giftEventText = shop.giftEventSlot.GetComponent<Text>();
		shop.specialEventText = shop.specialEventSlot.GetComponent<Text>();
		shop.timeEventButtonImage = Make<Image>("Time", shop.gameObject);
		shop.timeEventText = shop.timeEventButtonImage.gameObject.AddComponent<Text>();
		shop.buyButtonText = Enumerable.Range(0, 4).Select(i => Make<Text>("Buy" + i, shop.gameObject)).ToArray();
		shop.buySlotIds = new[] { "slot1", "slot2", "slot3", "slot4" };
		shop.buyPoints = new[] { 1200, 3500, 8000, 30000 };
		shop.overlay = PrefabControl.MakeOverlay(canvas.transform);
		EngineHost.Frame();
		return shop;
	}

	// Overlays under the shop's parent, besides the one that came with the shop.
	private static int Overlays(BuyPoint shop) => shop.transform.parent.children.Count(child => child.name == "Overlay") - 1;

	/// <summary>
	/// Text of the newest object with that name under the shop's parent.
	/// </summary>
	private static string Notice(BuyPoint shop, string name) => shop.transform.parent.children.Last(child => child.name == name).gameObject.GetComponentInChildren<Text>().text;

	[Fact]
	public void TapjoyBalanceIsCreditedOnce()
	{
		long uid = Registered();
		Restart();
		Tapjoy.AwardCurrency(30);
		DataControl.Init();
		// After a restart, Init adds the 30 awarded Tapjoy units to the 200 starting points,
		// giving 230, and reports them to the server.
		Assert.Equal(230, DataControl.Point);
		Until(() => Server.TapjoyPoints(uid) == 30);
		Tapjoy.AwardCurrency(20);
		BuyPoint shop = MakeShop();
		// Building a shop credits the pending 20; a second shop adds nothing more.
		Assert.Equal(250, DataControl.Point);
		Until(() => Server.TapjoyPoints(uid) == 50);
		MakeShop();
		Assert.Equal(250, DataControl.Point);

		bool overlaid = false;
		// While the Tapjoy offer shows, exactly one extra overlay covers the shop; by the next
		// frame it's gone and the 5 awarded meanwhile have been credited, giving 255.
		System.Action<TJPlacement> shown = placement => overlaid = Overlays(shop) == 1;
		TJPlacement.OnContentShow += shown;
		Tapjoy.AwardCurrency(5);
		shop.OnClickTapjoy();
		TJPlacement.OnContentShow -= shown;
		EngineHost.Frame();
		Assert.True(overlaid);
		Assert.Equal(0, Overlays(shop));
		Assert.Equal(255, DataControl.Point);
	}

	[Fact]
	public void ShopLayoutsTimerAndPrices()
	{
		BuyPoint shop = MakeShop();
		// With no event data, the time button shows the lock sprite and both event slots are
		// hidden; without a store price, each button shows its fixed dollar text.
		Assert.Equal("buypoint_bonus_lock", shop.timeEventButtonImage.sprite.name);
		Assert.False(shop.giftEventSlot.gameObject.activeSelf || shop.specialEventSlot.gameObject.activeSelf);
		Assert.Equal("$1.99,$4.99,$9.99,$29.99", string.Join(",", shop.buyButtonText.Select(t => t.text)));
		// Each slot shows only for a nonzero value, and 3725 seconds are shown as
		// hours:minutes:seconds, 1:02:05.
		foreach ((string gift, string special) in new[] { ("300", "500"), ("300", "0"), ("0", "500"), ("0", "0") })
		{
			DataControl.EventData = JsonMapper.ToObject($"{{\"GIFT_EVENT\":\"{gift}\",\"SPECIAL_EVENT\":\"{special}\"}}");
			DataControl.EventTime = 3725;
			shop = MakeShop();
			Assert.Equal(gift != "0", shop.giftEventSlot.gameObject.activeSelf);
			Assert.Equal(special != "0", shop.specialEventSlot.gameObject.activeSelf);
			Assert.Equal("1:02:05", shop.timeEventText.text);
		}
		DataControl.EventTime = 0;
		EngineHost.Frame();
		// With event data set and the timer at 0, the next frame switches the sprite to
		// bt_buypoint_0.
		Assert.Equal("bt_buypoint_0", shop.timeEventButtonImage.sprite.name);

		UnityPurchasing.LocalizedPrices[IapControl.productPointPrefix + "slot4"] = "39,000 won";
		StoreReady();
		UnityPurchasing.LocalizedPrices.Clear();
		// Only slot4 has a store price, so only its text changes.
		Assert.Equal("$1.99,$4.99,$9.99,39,000 won", string.Join(",", MakeShop().buyButtonText.Select(t => t.text)));
	}

	[Fact]
	public void BuyingAPackGrantsPointsOnlyWhenPaidAndAccepted()
	{
		Registered();
		StoreReady();
		BuyPoint shop = MakeShop();
		shop.OnClickBuySlot1();
		EngineHost.Run(0.5f);
		// Unpaid: no overlay stays up and the points remain at 200.
		Assert.Equal(0, Overlays(shop));
		Assert.Equal(200, DataControl.Point);

		UnityPurchasing.TestPays = true;
		int conversions = Plugins.DevicePlugin.AdwordsConversions;
		shop.OnClickBuySlot2();
		// A paid slot2 adds its 3500 points, 200 to 3700, shows "+ 3500", tracks the product with
		// Tapjoy and counts one conversion.
		Until(() => DataControl.Point == 3700);
		Assert.Equal("+ 3500", Notice(shop, "NoticePoint"));
		Assert.Equal(IapControl.productPointPrefix + "slot2", Tapjoy.TrackedPurchases.Last());
		Assert.Equal(conversions + 1, Plugins.DevicePlugin.AdwordsConversions);

		DataControl.SetUID(999999);
		shop.OnClickBuySlot3();
		EngineHost.Run(0.5f);
		// With the uid changed to 999999, a paid slot3 grants nothing.
		Assert.Equal(3700, DataControl.Point);
	}

	[Fact]
	public void EventClaimsGrantOnceAndNeedAUid()
	{
		// The server reports no waiting time for the time event.
		Server.TimeEventSeconds = 0;
		BuyPoint shop = MakeShop();
		shop.OnClickGift();
		shop.OnClickSpecial();
		// Without a uid, neither claim opens an overlay.
		Assert.Equal(0, Overlays(shop));
		Registered();
		Until(() => DataControl.EventData != null);
		shop = MakeShop();
		shop.OnClickGift();
		// Each claim adds its server points once and hides its slot.
		Until(() => DataControl.Point == 200 + Server.GiftPoint);
		Assert.False(shop.giftEventSlot.gameObject.activeSelf);
		shop.OnClickSpecial();
		Until(() => DataControl.Point == 200 + Server.GiftPoint + Server.SpecialPoint);
		Assert.False(shop.specialEventSlot.gameObject.activeSelf);
		shop.OnClickGift();
		Until(() => Overlays(shop) == 0 && shop.transform.parent.children.Any(child => child.name == "NoticeText"));
		// A second gift claim is refused: the overlay closes and the notice reads the expiry text.
		Assert.Equal("EVENT BONUS HAS EXPIRED", Notice(shop, "NoticeText"));

		int point = DataControl.Point;
		Server.TimeEventSeconds = 3600;
		DataControl.EventTime = 5;
		shop.OnClickTime();
		// With time still left, OnClickTime opens no overlay.
		Assert.Equal(0, Overlays(shop));
		DataControl.EventTime = 0;
		shop.OnClickTime();
		// At zero the claim grants TimePoint and restarts the timer at the server's 3600 seconds.
		Until(() => DataControl.EventTime == 3600);
		Assert.Equal(point + Server.TimePoint, DataControl.Point);

		int closed = 0;
		shop.resultDelegate = () => closed++;
		shop.OnClickClose();
		EngineHost.Frame();
		// Closing runs resultDelegate once and destroys the overlay.
		Assert.True(closed == 1 && shop.overlay == null);
	}
}
