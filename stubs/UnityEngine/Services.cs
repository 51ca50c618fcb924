// Stand-in for the Unity engine's services (UnityEngine.Purchasing, .Advertisements, .Analytics, .Profiling, .SocialPlatforms.Impl): plain, written from the game's calls.
// Billing answers unpaid: a purchase always fails (PaymentDeclined), nothing has a receipt; restoring transactions
// answers false. Ads are not supported and never ready. Answers come on the next frame.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine.Purchasing
{
	public enum ProductType { Consumable = 0, NonConsumable = 1 }
	public enum AppStore { GooglePlay = 1 }
	public enum FakeStoreUIMode { StandardUser = 1 }
	public enum PurchaseProcessingResult { Complete = 0 }
	public enum PurchaseFailureReason { PaymentDeclined = 5, DuplicateTransaction = 6 }
	public enum InitializationFailureReason { PurchasingUnavailable, NoProductsAvailable, AppNotKnown }

	public static class GooglePlay { public const string Name = "GooglePlay"; }
	public static class AppleAppStore { public const string Name = "AppleAppStore"; }

	public interface IPurchasingModule { }
	public interface IStoreConfiguration { }
	public interface IStoreExtension { }
	public interface IGooglePlayConfiguration : IStoreConfiguration { void SetPublicKey(string key); }
	public interface IAppleExtensions : IStoreExtension { void RestoreTransactions(Action<bool> callback); }

	public class StandardPurchasingModule : IPurchasingModule
	{
		public AppStore appStore { get; private set; }
		public FakeStoreUIMode useFakeStoreUIMode { get; set; }
		public static StandardPurchasingModule Instance(AppStore store) => new StandardPurchasingModule { appStore = store };
	}

	public class IDs : IEnumerable<KeyValuePair<string, string>>
	{
		readonly Dictionary<string, string> FIds = new Dictionary<string, string>();
		public void Add(string id, params string[] stores) { foreach(var s in stores) FIds[s] = id; }
		public IEnumerator<KeyValuePair<string, string>> GetEnumerator() => FIds.GetEnumerator();
		IEnumerator IEnumerable.GetEnumerator() => FIds.GetEnumerator();
	}

	public class ConfigurationBuilder
	{
		class GooglePlayConfig : IGooglePlayConfiguration { public void SetPublicKey(string key) { } }
		internal List<ProductDefinition> Products = new List<ProductDefinition>();
		/// <summary>
		/// Both module arguments are ignored, so every builder leads to the same unpaid store,
		/// whatever AppStore was chosen.
		/// </summary>
		public static ConfigurationBuilder Instance(IPurchasingModule first, params IPurchasingModule[] rest) => new ConfigurationBuilder();
		/// <summary>
		/// This always hands back a Google Play configuration whose SetPublicKey does nothing; a T
		/// that this configuration does not implement makes the cast throw InvalidCastException.
		/// </summary>
		public T Configure<T>() where T : IStoreConfiguration => (T)(object)new GooglePlayConfig();
		/// <summary>
		/// The store IDs are dropped, and only the product id and type are kept.
		/// </summary>
		public ConfigurationBuilder AddProduct(string id, ProductType type, IDs storeIDs) {
			Products.Add(new ProductDefinition(id, type));
			return this;
		}
	}

	public class ProductDefinition
	{
		public string id { get; }
		public ProductType type { get; }
		internal ProductDefinition(string id, ProductType type) { this.id = id; this.type = type; }
	}

	public class ProductMetadata
	{
		public string localizedPriceString { get; internal set; } = "";
		public string localizedTitle { get; internal set; } = "";
	}

	public class Product
	{
		public ProductDefinition definition { get; internal set; }
		public ProductMetadata metadata { get; internal set; }
		public bool hasReceipt => false;
	}

	public class ProductCollection
	{
		internal Product[] FAll;
		public Product[] all => FAll;
		public Product WithID(string id) { foreach(var p in FAll) if(p.definition.id == id) return p; return null; }
	}

	public class PurchaseEventArgs
	{
		public Product purchasedProduct { get; }
	}

	public interface IStoreListener
	{
		void OnInitialized(IStoreController controller, IExtensionProvider extensions);
		void OnPurchaseFailed(Product i, PurchaseFailureReason p);
	}
	public interface IStoreController
	{
		ProductCollection products { get; }
		void InitiatePurchase(Product product);
	}
	public interface IExtensionProvider { T GetExtension<T>() where T : IStoreExtension; }

	public static class UnityPurchasing
	{
		class Store : IStoreController, IExtensionProvider, IAppleExtensions
		{
			internal IStoreListener Listener;
			public ProductCollection products { get; } = new ProductCollection();
			public void InitiatePurchase(Product product) {
				Debug.Log("Purchase " + (product != null ? product.definition.id : "?") + ": unpaid");
				Engine.Later(() => Listener.OnPurchaseFailed(product, PurchaseFailureReason.PaymentDeclined));
			}
			public T GetExtension<T>() where T : IStoreExtension => this is T t ? t : default;
			public void RestoreTransactions(Action<bool> callback) => Engine.Later(() => callback(false));
		}

		// OnInitialized comes on the next frame with the builder's products (title = product id).
		public static void Initialize(IStoreListener listener, ConfigurationBuilder builder) {
			var s = new Store { Listener = listener };
			var l = new List<Product>();
			// The localizedPriceString stays empty, where a real store fills in a price.
			foreach(var d in builder.Products) l.Add(new Product { definition = d, metadata = new ProductMetadata { localizedTitle = d.id } });
			s.products.FAll = l.ToArray();
			Engine.Later(() => listener.OnInitialized(s, s));
		}
	}
}

namespace UnityEngine.Purchasing.Security
{
	// Imported by the game, nothing used.
	public interface IPurchaseReceipt { }
}

namespace UnityEngine.Advertisements
{
	public enum ShowResult { Failed = 0, Skipped = 1, Finished = 2 }
	public class ShowOptions
	{
		public Action<ShowResult> resultCallback { get; set; }
	}
	// Ads are not supported here: never initialized, never ready; Show answers Failed.
	public static class Advertisement
	{
		public static bool isSupported => false;
		public static bool isInitialized => false;
		public static void Initialize(string gameId, bool testMode) { }
		public static bool IsReady(string placementId) => false;
		public static void Show(string placementId, ShowOptions showOptions) { if(showOptions?.resultCallback != null) Engine.Later(() => showOptions.resultCallback(ShowResult.Failed)); }
	}
}

namespace UnityEngine.Analytics
{
	// Imported by the game, nothing used.
	public static class Analytics { }
}

namespace UnityEngine.Profiling
{
	public static class Profiler
	{
		/// <summary>
		/// This reports the .NET garbage collector's managed heap without forcing a collection,
		/// while Unity's profiler counts memory held by the engine's own allocators.
		/// </summary>
		public static long GetTotalAllocatedMemoryLong() => GC.GetTotalMemory(false);
	}
}

namespace UnityEngine.SocialPlatforms.Impl
{
	// Imported by the game, nothing used.
	public class UserProfile { }
}
