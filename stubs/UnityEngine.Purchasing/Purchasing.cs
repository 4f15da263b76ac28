// Stand-in for Unity's purchasing API (not Unity's code): a store with no billing behind it.
// Initialize answers with the products it was given, priced as LocalizedPrices says; a purchase is declined unless a test's own
// call sets TestPays, and then it is paid with a receipt in the store's form. Apple's restore
// finds nothing to restore.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using LitJson;

namespace UnityEngine.Purchasing
{
	public enum ProductType
	{
		Consumable
	}

	public enum InitializationFailureReason
	{
		PurchasingUnavailable,
		NoProductsAvailable,
		AppNotKnown
	}

	public enum PurchaseFailureReason
	{
		PaymentDeclined
	}

	public enum PurchaseProcessingResult
	{
		Complete
	}

	public interface IStoreListener
	{
		void OnInitialized(IStoreController controller, IExtensionProvider extensions);
		void OnInitializeFailed(InitializationFailureReason error);
		PurchaseProcessingResult ProcessPurchase(PurchaseEventArgs args);
		void OnPurchaseFailed(Product product, PurchaseFailureReason failureReason);
	}

	public interface IStoreController
	{
		ProductCollection products { get; }
		void InitiatePurchase(Product product);
	}

	public interface IStoreExtension
	{
	}

	public interface IExtensionProvider
	{
		T GetExtension<T>() where T : IStoreExtension;
	}

	public interface IAppleExtensions : IStoreExtension
	{
		void RestoreTransactions(Action<bool> callback);
	}

	public interface IGooglePlayConfiguration
	{
		void SetPublicKey(string key);
	}

	public class ProductDefinition
	{
		public string id { get; internal set; }
		public string storeSpecificId => id;
	}

	// Prices are null unless set.
	public class ProductMetadata
	{
		public string localizedPriceString { get; internal set; }
		public string isoCurrencyCode { get; internal set; }
		public decimal localizedPrice { get; internal set; }
	}

	public class Product
	{
		public ProductDefinition definition { get; } = new ProductDefinition();
		public ProductMetadata metadata { get; } = new ProductMetadata();
		/// <summary>
		/// Always true in this stub, whereas Unity reports false for a product the store could not
		/// offer.
		/// </summary>
		public bool availableToPurchase => true;
		public string receipt { get; internal set; }
		public string transactionID { get; internal set; }
	}

	public class ProductCollection
	{
		public Product[] all { get; internal set; }

		public Product WithID(string id) => all.FirstOrDefault(p => p.definition.id == id);
	}

	public class PurchaseEventArgs
	{
		public Product purchasedProduct { get; internal set; }
	}

	public class StandardPurchasingModule
	{
		public static StandardPurchasingModule Instance() => new StandardPurchasingModule();
	}

	public class ConfigurationBuilder : IGooglePlayConfiguration
	{
		internal readonly List<string> productIds = new List<string>();
		internal string publicKey;

		public static ConfigurationBuilder Instance(StandardPurchasingModule module) => new ConfigurationBuilder();

		public T Configure<T>() => (T)(object)this;

		public void SetPublicKey(string key) => publicKey = key;

		public ConfigurationBuilder AddProduct(string id, ProductType type)
		{
			productIds.Add(id);
			return this;
		}
	}

	public static class UnityPurchasing
	{
		// Only a test's own call sets it: then purchases are paid.
		public static bool TestPays { get; set; }

		// The store's localized price labels by product id; none unless set.
		public static readonly Dictionary<string, string> LocalizedPrices = new Dictionary<string, string>();

		/// <summary>
		/// This stub calls OnInitialized at once, inside Initialize, and never OnInitializeFailed;
		/// Unity answers later and can fail.
		/// </summary>
		public static void Initialize(IStoreListener listener, ConfigurationBuilder builder)
		{
			StandInStore store = new StandInStore(listener, builder.productIds);
			listener.OnInitialized(store, store);
		}
	}

	internal class StandInStore : IStoreController, IExtensionProvider, IAppleExtensions
	{
		private readonly IStoreListener listener;
		private int orders;

		public StandInStore(IStoreListener listener, IEnumerable<string> ids)
		{
			this.listener = listener;
			products = new ProductCollection { all = ids.Select(id => new Product { definition = { id = id }, metadata = { localizedPriceString = UnityPurchasing.LocalizedPrices.GetValueOrDefault(id) } }).ToArray() };
		}

		public ProductCollection products { get; }

		public void InitiatePurchase(Product product)
		{
			if (!UnityPurchasing.TestPays)
			{
				listener.OnPurchaseFailed(product, PurchaseFailureReason.PaymentDeclined);
				return;
			}
			product.transactionID = "GPA." + ++orders;
			string json = JsonMapper.ToJson(new Dictionary<string, string> { { "productId", product.definition.id }, { "orderId", product.transactionID } });
			// The signature here is a Base64 SHA-256 hash of the JSON, not one made with the
			// store's key, and the key given to SetPublicKey is never used.
			string signature = Convert.ToBase64String(SHA256.HashData(Encoding.UTF8.GetBytes(json)));
			string payload = JsonMapper.ToJson(new Dictionary<string, string> { { "json", json }, { "signature", signature } });
			product.receipt = JsonMapper.ToJson(new Dictionary<string, string> { { "Store", "GooglePlay" }, { "TransactionID", product.transactionID }, { "Payload", payload } });
			listener.ProcessPurchase(new PurchaseEventArgs { purchasedProduct = product });
		}

		public T GetExtension<T>() where T : IStoreExtension => (T)(object)this;

		public void RestoreTransactions(Action<bool> callback) => callback(true);
	}
}
