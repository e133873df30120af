// Stand-in for Unity IAP (UnityEngine.Purchasing), the billing store: it initialises with the products it is given (the catalog among the resources); every purchase fails, unpaid, unless a test approves it.
using System;
using System.Collections.Generic;

namespace UnityEngine.Purchasing
{
	public enum ProductType { Consumable, NonConsumable, Subscription }

	public enum FakeStoreUIMode { Default, StandardUser, DeveloperUser }

	public enum InitializationFailureReason { PurchasingUnavailable, NoProductsAvailable, AppNotKnown }

	public enum PurchaseFailureReason { PurchasingUnavailable, ExistingPurchasePending, ProductUnavailable, SignatureInvalid, UserCancelled, PaymentDeclined, DuplicateTransaction, Unknown }

	public enum PurchaseProcessingResult { Complete, Pending }

	public interface IPurchasingModule { }
	public interface IStoreConfiguration { }
	public interface IStoreExtension { }

	public interface IAppleConfiguration : IStoreConfiguration { }

	public interface IAppleExtensions : IStoreExtension
	{
		void RefreshAppReceipt(Action<string> successCallback, Action errorCallback);
		void RestoreTransactions(Action<bool> callback);
	}

	public interface IStoreListener
	{
		void OnInitialized(IStoreController controller, IExtensionProvider extensions);
		void OnInitializeFailed(InitializationFailureReason error);
		PurchaseProcessingResult ProcessPurchase(PurchaseEventArgs e);
		void OnPurchaseFailed(Product i, PurchaseFailureReason p);
	}

	public interface IStoreController
	{
		ProductCollection products { get; }
		void InitiatePurchase(Product product);
	}

	public interface IExtensionProvider
	{
		T GetExtension<T>() where T : IStoreExtension;
	}

	public class ProductDefinition
	{
		public string id { get; private set; }
		public string storeSpecificId { get; private set; }
		public ProductType type { get; private set; }

		public ProductDefinition(string id, string storeSpecificId, ProductType type)
		{
			this.id = id;
			this.storeSpecificId = storeSpecificId;
			this.type = type;
		}
	}

	// No store quotes prices here: as Unity's fake store, a product's price is its catalog price in USD, else the metadata stays blank.
	public class ProductMetadata
	{
		public string localizedPriceString { get; private set; } = "";
		public decimal localizedPrice { get; private set; }
		public string isoCurrencyCode { get; private set; } = "";

		internal ProductMetadata() { }

		internal ProductMetadata(decimal price)
		{
			localizedPriceString = price.ToString(System.Globalization.CultureInfo.InvariantCulture);
			localizedPrice = price;
			isoCurrencyCode = "USD";
		}
	}

	public class Product
	{
		public ProductDefinition definition { get; private set; }
		public ProductMetadata metadata { get; private set; }
		public bool availableToPurchase { get; private set; }
		public string receipt { get; internal set; }

		internal Product(ProductDefinition definition, ProductMetadata metadata)
		{
			this.definition = definition;
			this.metadata = metadata;
			availableToPurchase = true;
		}
	}

	public class ProductCollection
	{
		readonly List<Product> m_products;

		internal ProductCollection(List<Product> products) { m_products = products; }

		public Product WithID(string id) { return m_products.Find(p => p.definition.id == id); }
	}

	public class PurchaseEventArgs
	{
		public Product purchasedProduct { get; private set; }

		internal PurchaseEventArgs(Product purchasedProduct) { this.purchasedProduct = purchasedProduct; }
	}

	public class IDs
	{
		readonly Dictionary<string, string> m_ids = new Dictionary<string, string>();

		public void Add(string id, params string[] stores)
		{
			foreach (string store in stores)
				m_ids[store] = id;
		}
	}

	public class StoreID
	{
		public string store;
		public string id;
	}

	public class Price
	{
		public decimal value;
	}

	public class ProductCatalogItem
	{
		public string id;
		public ProductType type;
		public List<StoreID> allStoreIDs = new List<StoreID>();
		public Price googlePrice = new Price();
	}

	public class ProductCatalog
	{
		internal readonly List<ProductCatalogItem> m_products = new List<ProductCatalogItem>();

		public ICollection<ProductCatalogItem> allProducts { get { return m_products; } }

		// As Unity IAP: the catalog is the text asset "IAPProductCatalog" among the build's resources, in the IAP Catalog window's JSON
		// ({"products":[{"id":..,"type":0,"googlePrice":{"num":0.99}}]}); none is shipped, so it is empty unless the host puts one there.
		public static ProductCatalog LoadDefaultCatalog()
		{
			ProductCatalog catalog = new ProductCatalog();
			TextAsset asset = Resources.Load<TextAsset>("IAPProductCatalog");
			if (asset == null)
				return catalog;
			using (System.Text.Json.JsonDocument json = System.Text.Json.JsonDocument.Parse(asset.text))
				foreach (System.Text.Json.JsonElement product in json.RootElement.GetProperty("products").EnumerateArray())
				{
					ProductCatalogItem item = new ProductCatalogItem { id = product.GetProperty("id").GetString() };
					if (product.TryGetProperty("type", out System.Text.Json.JsonElement type))
						item.type = (ProductType)type.GetInt32();
					if (product.TryGetProperty("googlePrice", out System.Text.Json.JsonElement price) && price.TryGetProperty("num", out System.Text.Json.JsonElement num))
						item.googlePrice.value = num.GetDecimal();
					catalog.m_products.Add(item);
				}
			return catalog;
		}
	}

	public class StandardPurchasingModule : IPurchasingModule
	{
		static StandardPurchasingModule s_instance;

		public FakeStoreUIMode useFakeStoreUIMode { get; set; }

		public static StandardPurchasingModule Instance()
		{
			if (s_instance == null)
				s_instance = new StandardPurchasingModule();
			return s_instance;
		}
	}

	public class ConfigurationBuilder
	{
		internal readonly List<ProductDefinition> m_products = new List<ProductDefinition>();

		ConfigurationBuilder() { }

		public static ConfigurationBuilder Instance(IPurchasingModule first, params IPurchasingModule[] rest) { return new ConfigurationBuilder(); }

		public ConfigurationBuilder AddProduct(string id, ProductType type) { return AddProduct(id, type, null); }
		public ConfigurationBuilder AddProduct(string id, ProductType type, IDs storeIDs)
		{
			m_products.RemoveAll(p => p.id == id);
			m_products.Add(new ProductDefinition(id, id, type));
			return this;
		}

		public T Configure<T>() where T : IStoreConfiguration { return StandInStore.Instance is T t ? t : default(T); }
	}

	public static class UnityPurchasing
	{
		// As Unity IAP: the store answers with OnInitialized when it has products, with OnInitializeFailed(NoProductsAvailable) when it has none.
		public static void Initialize(IStoreListener listener, ConfigurationBuilder builder)
		{
			if (builder.m_products.Count == 0)
			{
				listener.OnInitializeFailed(InitializationFailureReason.NoProductsAvailable);
				return;
			}
			ProductCatalog catalog = ProductCatalog.LoadDefaultCatalog();
			List<Product> products = builder.m_products.ConvertAll(d =>
			{
				ProductCatalogItem item = catalog.m_products.Find(p => p.id == d.id);
				return new Product(d, item == null ? new ProductMetadata() : new ProductMetadata(item.googlePrice.value));
			});
			listener.OnInitialized(new StandInStore.Controller(listener, products), StandInStore.Instance);
		}
	}

	// The store behind the stand-in: no payment is ever taken, so every purchase fails as declined, except the one a test approves.
	public class StandInStore : IExtensionProvider, IAppleExtensions, IAppleConfiguration
	{
		internal static readonly StandInStore Instance = new StandInStore();
		static bool s_approved;
		static string s_receipt;

		// For tests only: the next InitiatePurchase succeeds and calls ProcessPurchase with a product holding this receipt. Nothing else makes a purchase succeed.
		public static void ApproveNextPurchase(string receipt)
		{
			s_approved = true;
			s_receipt = receipt;
		}

		// For tests only: forgets an approval not yet used.
		public static void Reset()
		{
			s_approved = false;
			s_receipt = null;
		}

		internal class Controller : IStoreController
		{
			readonly IStoreListener m_listener;
			readonly List<Product> m_products;

			public ProductCollection products { get; private set; }

			internal Controller(IStoreListener listener, List<Product> products)
			{
				m_listener = listener;
				m_products = products;
				this.products = new ProductCollection(products);
			}

			public void InitiatePurchase(Product product)
			{
				if (product == null || !m_products.Contains(product))
				{
					m_listener.OnPurchaseFailed(product, PurchaseFailureReason.ProductUnavailable);
					return;
				}
				if (!s_approved)
				{
					m_listener.OnPurchaseFailed(product, PurchaseFailureReason.PaymentDeclined);
					return;
				}
				product.receipt = s_receipt;
				Reset();
				m_listener.ProcessPurchase(new PurchaseEventArgs(product));
			}
		}

		public T GetExtension<T>() where T : IStoreExtension { return this is T t ? t : default(T); }

		// There is no App Store: no receipt to refresh, no past purchase to restore.
		public void RefreshAppReceipt(Action<string> successCallback, Action errorCallback) { errorCallback(); }
		public void RestoreTransactions(Action<bool> callback) { callback(true); }
	}
}
