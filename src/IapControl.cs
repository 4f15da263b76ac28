/*
 * Wraps Unity IAP behind one lazily created, persistent instance. Static entry points store a
 * single result callback and forward to instance methods that look up products and start
 * purchases. Store setup runs from the instance's Start, and the controller and extension provider
 * it receives are kept in static fields that every call shares. Purchase outcomes arrive later
 * through the IStoreListener callbacks, which report to the most recently stored callback.
 * Restores also signal their end through a second callback, and the last successful purchase is
 * kept so it can be reported to Tapjoy afterwards.
 */
using System;
using UnityEngine;
using UnityEngine.Purchasing;

public class IapControl : MonoBehaviour, IStoreListener
{
	public delegate void ResultDelegate(bool result, PurchaseEventArgs args);

	public delegate void ResultDelegateRestoreEnd();

	private static IStoreController m_StoreController;

	private static IExtensionProvider m_StoreExtensionProvider;

	private ResultDelegate resultDelegate;

	private ResultDelegateRestoreEnd resultDelegateRestoreEnd;

	private bool isInit;

	/// <summary>
	/// Written by ProcessPurchase and read by TapjoyPurchaseResult, so only the most recent
	/// successful purchase can be reported.
	/// </summary>
	private PurchaseEventArgs puchaseArgs;

	private string[] productIds = new string[12]
	{
		productDogPrefix + "wolly",
		productDogPrefix + "jjiny",
		productDogPrefix + "bull",
		productDogPrefix + "hao",
		productDogPrefix + "pompom",
		productDogPrefix + "corgi",
		productDogPrefix + "hiro",
		productDogPrefix + "daisy",
		productDogPrefix + "bella",
		productDogPrefix + "max",
		productDogPrefix + "chao",
		productDogPrefix + "coon"
	};

	private string[] productPointIds = new string[4]
	{
		productPointPrefix + "slot1",
		productPointPrefix + "slot2",
		productPointPrefix + "slot3",
		productPointPrefix + "slot4"
	};

	public static string productPointPrefix = "runningdog.buypoint_";

	public static string productDogPrefix = "buydog_";

	private static IapControl inst = null;

	private static UnityEngine.Object lockObj = new UnityEngine.Object();

	/// <summary>
	/// Double-checked lock: the factory runs only on first access, and later reads return the
	/// stored instance without taking the lock.
	/// </summary>
	private static IapControl Inst
	{
		get
		{
			if (inst == null)
			{
				lock (lockObj)
				{
					if (inst == null)
					{
						inst = Factory.MakeIapControlDontDestroy();
					}
				}
			}
			return inst;
		}
	}

	/// <summary>
	/// Only sets the flag. Reading Inst is what creates the instance, and the store itself is
	/// initialized from that instance's Start.
	/// </summary>
	public static void Init()
	{
		if (!Inst.isInit)
		{
			Inst.isInit = true;
		}
	}

	/// <summary>
	/// Character 1 maps to the first product. Any other index maps to charIndex - 4, so 4 also
	/// gives index 0, 5 gives index 1 and 15 gives index 11. Indexes outside 0..11, for example
	/// charIndex 2, 3 or 16, return without calling the callback.
	/// </summary>
	public static void BuyDog(int charIndex, ResultDelegate _resultDelegate)
	{
		int productIndex = 0;
		if (charIndex == 1)
		{
			productIndex = 0;
		}
		else
		{
			productIndex = charIndex - 4;
			if (productIndex < 0 || productIndex >= Inst.productIds.Length)
			{
				return;
			}
		}
		// Stored before buying, because the outcome is reported later through ProcessPurchase or
		// OnPurchaseFailed. A later call replaces it.
		Inst.resultDelegate = _resultDelegate;
		Inst.BuyProductID(Inst.productIds[productIndex]);
	}

	public static void BuyPoint(string name, ResultDelegate _resultDelegate)
	{
		Inst.resultDelegate = _resultDelegate;
		if (m_StoreController == null)
		{
			Inst.ExcuteResultDelegate(result: false, "BuyPoint: m_StoreController == null");
			return;
		}
		Product[] all = m_StoreController.products.all;
		if (all == null)
		{
			Inst.ExcuteResultDelegate(result: false, "BuyPoint: products == null");
			return;
		}
		// Takes the first product in store order whose id contains the lowercased name. For
		// example, 'Slot2' becomes 'slot2' and matches the point product ending in slot2.
		name = name.ToLower();
		foreach (Product product in all)
		{
			if (product.definition.id.Contains(name))
			{
				Inst.BuyProductID(product.definition.id);
				return;
			}
		}
		Inst.ExcuteResultDelegate(result: false, "BuyPoint: no product");
	}

	/// <summary>
	/// Uses the same first-substring match as BuyPoint. Returns null when the store is not ready or
	/// no id matches.
	/// </summary>
	public static string GetLocalizePrice(string name)
	{
		if (m_StoreController == null)
		{
			return null;
		}
		Product[] all = m_StoreController.products.all;
		if (all == null)
		{
			return null;
		}
		name = name.ToLower();
		foreach (Product product in all)
		{
			if (product.definition.id.Contains(name))
			{
				return product.metadata.localizedPriceString;
			}
		}
		return null;
	}

	public static void Restore(ResultDelegate _resultDelegate, ResultDelegateRestoreEnd _resultDelegateRestoreEnd)
	{
		Inst.RestorePurchases(_resultDelegate, _resultDelegateRestoreEnd);
	}

	public static void SendTapjoyPurchaseResult()
	{
		Inst.TapjoyPurchaseResult();
	}

	/// <summary>
	/// Skips setup when the static controller and provider already exist from an earlier
	/// initialization.
	/// </summary>
	private void Start()
	{
		if (!IsInitialized())
		{
			InitializePurchasing();
		}
	}

	private bool IsInitialized()
	{
		if (m_StoreController != null)
		{
			return m_StoreExtensionProvider != null;
		}
		return false;
	}

	/// <summary>
	/// Registers all twelve dog ids and four point ids as consumables, then starts initialization.
	/// The result comes back through OnInitialized or OnInitializeFailed.
	/// </summary>
	private void InitializePurchasing()
	{
		ConfigurationBuilder configurationBuilder = ConfigurationBuilder.Instance(StandardPurchasingModule.Instance());
		configurationBuilder.Configure<IGooglePlayConfiguration>().SetPublicKey("YOUR_GOOGLE_PLAY_PUBLIC_KEY");
		for (int i = 0; i < productIds.Length; i++)
		{
			configurationBuilder.AddProduct(productIds[i], ProductType.Consumable);
		}
		for (int j = 0; j < productPointIds.Length; j++)
		{
			configurationBuilder.AddProduct(productPointIds[j], ProductType.Consumable);
		}
		UnityPurchasing.Initialize(this, configurationBuilder);
	}

	public void OnInitialized(IStoreController controller, IExtensionProvider extensions)
	{
		Debug.Log("OnInitialized: SUCCESS");
		m_StoreController = controller;
		m_StoreExtensionProvider = extensions;
	}

	public void OnInitializeFailed(InitializationFailureReason error)
	{
		Debug.Log("OnInitialize: FAIL[" + error + "]");
		switch (error)
		{
		case InitializationFailureReason.AppNotKnown:
			Debug.LogError("Is your App correctly uploaded on the relevant publisher console?");
			break;
		case InitializationFailureReason.PurchasingUnavailable:
			Debug.Log("Billing disabled!");
			break;
		case InitializationFailureReason.NoProductsAvailable:
			Debug.Log("No products available for purchase!");
			break;
		}
	}

	/// <summary>
	/// Failures before the store call report false at once, and exceptions are also turned into a
	/// false result. A purchase that does start reports only later, through the listener callbacks.
	/// </summary>
	private void BuyProductID(string productId)
	{
		try
		{
			if (IsInitialized())
			{
				Product product = m_StoreController.products.WithID(productId);
				if (product != null && product.availableToPurchase)
				{
					Debug.Log($"Purchasing Product:{product.definition.id}");
					m_StoreController.InitiatePurchase(product);
				}
				else
				{
					ExcuteResultDelegate(result: false, "BuyProductID: FAIL. Not purchasing product");
				}
				return;
			}
			ExcuteResultDelegate(result: false, "BuyProductID: FAIL. Not initialized");
		}
		catch (Exception ex)
		{
			ExcuteResultDelegate(result: false, "BuyProductID: FAIL. Exception during purchase" + ex);
		}
	}

	/// <summary>
	/// Restoring is only attempted on iOS and macOS players. Elsewhere, or before initialization,
	/// the end callback fires immediately. Restored purchases arrive one by one through
	/// ProcessPurchase, and the end callback runs when the Apple restore finishes.
	/// </summary>
	public void RestorePurchases(ResultDelegate _resultDelegate, ResultDelegateRestoreEnd _resultDelegateRestoreEnd)
	{
		resultDelegate = _resultDelegate;
		resultDelegateRestoreEnd = _resultDelegateRestoreEnd;
		if (!IsInitialized())
		{
			Debug.Log("RestorePurchases FAIL. Not initialized.");
			ExcuteResultDelegateRestoreEnd();
		}
		else if (Application.platform == RuntimePlatform.IPhonePlayer || Application.platform == RuntimePlatform.OSXPlayer)
		{
			Debug.Log("RestorePurchases started ...");
			IAppleExtensions extension = m_StoreExtensionProvider.GetExtension<IAppleExtensions>();
			extension.RestoreTransactions(delegate(bool result)
			{
				Debug.Log("RestorePurchases continuing: " + result + ". If no further messages, no purchases available to restore.");
				ExcuteResultDelegateRestoreEnd();
			});
		}
		else
		{
			Debug.Log("RestorePurchases FAIL. Not supported on this platform. Current = " + Application.platform);
			ExcuteResultDelegateRestoreEnd();
		}
	}

	/// <summary>
	/// Returning Complete tells Unity IAP the purchase is finished, so it is not delivered again as
	/// pending.
	/// </summary>
	public PurchaseProcessingResult ProcessPurchase(PurchaseEventArgs args)
	{
		puchaseArgs = args;
		ExcuteResultDelegate(result: true, "ProcessPurchase: Success Receipt:" + args.purchasedProduct.receipt, args);
		return PurchaseProcessingResult.Complete;
	}

	public void OnPurchaseFailed(Product product, PurchaseFailureReason failureReason)
	{
		ExcuteResultDelegate(result: false, $"OnPurchaseFailed: FAIL.Product: '{product.definition.storeSpecificId}',PurchaseFailureReason: {failureReason}");
	}

	/// <summary>
	/// Needs an earlier ProcessPurchase to have stored arguments. It reports that product's id,
	/// currency code and localized price.
	/// </summary>
	private void TapjoyPurchaseResult()
	{
		TapjoyUnity.Tapjoy.TrackPurchase(puchaseArgs.purchasedProduct.definition.id, puchaseArgs.purchasedProduct.metadata.isoCurrencyCode, Convert.ToDouble(puchaseArgs.purchasedProduct.metadata.localizedPrice), null);
	}

	/// <summary>
	/// The text is logged only when no callback is set. Args is passed only from ProcessPurchase.
	/// </summary>
	public void ExcuteResultDelegate(bool result, string resultString, PurchaseEventArgs args = null)
	{
		if (resultDelegate != null)
		{
			resultDelegate(result, args);
		}
		else
		{
			Debug.Log("ExcuteResultDelegate:" + resultString);
		}
	}

	public void ExcuteResultDelegateRestoreEnd()
	{
		if (resultDelegateRestoreEnd != null)
		{
			resultDelegateRestoreEnd();
		}
	}
}
