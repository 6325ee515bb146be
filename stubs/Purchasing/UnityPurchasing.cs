// Stand-in for Unity IAP (UnityEngine.Purchasing): billing is not rebuilt here. Initialising succeeds one frame
// later with the products the ConfigurationBuilder names; every purchase ends, one frame later, with
// OnPurchaseFailed (unpaid). Only a test's own call (StandInStore.NextPurchaseSucceeds) makes one succeed.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine.Purchasing
{
	public enum ProductType
	{
		Consumable,
		NonConsumable,
		Subscription,
	}

	public enum InitializationFailureReason
	{
		PurchasingUnavailable,
		NoProductsAvailable,
		AppNotKnown,
	}

	public enum PurchaseFailureReason
	{
		PurchasingUnavailable,
		ExistingPurchasePending,
		ProductUnavailable,
		SignatureInvalid,
		UserCancelled,
		PaymentDeclined,
		DuplicateTransaction,
		Unknown,
	}

	public enum PurchaseProcessingResult
	{
		Complete,
		Pending,
	}

	public class ProductDefinition
	{
		public ProductDefinition(string id, string storeSpecificId, ProductType type)
		{
			this.id = id;
			this.storeSpecificId = storeSpecificId;
			this.type = type;
		}

		public ProductDefinition(string id, ProductType type) : this(id, id, type) { }

		public string id { get; private set; }
		public string storeSpecificId { get; private set; }
		public ProductType type { get; private set; }
	}

	public class ProductMetadata
	{
		public ProductMetadata(string priceString, string title, string description, string currencyCode, decimal localizedPrice)
		{
			localizedPriceString = priceString;
			localizedTitle = title;
			localizedDescription = description;
			isoCurrencyCode = currencyCode;
			this.localizedPrice = localizedPrice;
		}

		public string localizedPriceString { get; private set; }
		public string localizedTitle { get; private set; }
		public string localizedDescription { get; private set; }
		public string isoCurrencyCode { get; private set; }
		public decimal localizedPrice { get; private set; }
	}

	public class Product
	{
		internal Product(ProductDefinition definition, ProductMetadata metadata)
		{
			this.definition = definition;
			this.metadata = metadata;
		}

		public ProductDefinition definition { get; private set; }
		public ProductMetadata metadata { get; private set; }
		/// <summary>
		/// Always true in this stub. In Unity IAP it reflects whether the store actually offers the
		/// product.
		/// </summary>
		public bool availableToPurchase { get { return true; } }
		public string transactionID { get; internal set; }
		public string receipt { get; internal set; }

		public bool hasReceipt
		{
			get { return !string.IsNullOrEmpty(receipt); }
		}
	}

	public class ProductCollection
	{
		private readonly Product[] products;

		internal ProductCollection(Product[] products)
		{
			this.products = products;
		}

		public Product[] all
		{
			get { return products; }
		}

		public Product WithID(string id)
		{
			return products.FirstOrDefault(p => p.definition.id == id);
		}
	}

	public class PurchaseEventArgs
	{
		internal PurchaseEventArgs(Product purchasedProduct)
		{
			this.purchasedProduct = purchasedProduct;
		}

		public Product purchasedProduct { get; private set; }
	}

	public interface IStoreController
	{
		ProductCollection products { get; }
		void InitiatePurchase(Product product);
		void InitiatePurchase(string productId);
		void ConfirmPendingPurchase(Product product);
	}

	public interface IStoreExtension
	{
	}

	public interface IExtensionProvider
	{
		T GetExtension<T>() where T : IStoreExtension;
	}

	public interface IStoreListener
	{
		void OnInitializeFailed(InitializationFailureReason error);
		PurchaseProcessingResult ProcessPurchase(PurchaseEventArgs e);
		void OnPurchaseFailed(Product i, PurchaseFailureReason p);
		void OnInitialized(IStoreController controller, IExtensionProvider extensions);
	}

	public interface IPurchasingModule
	{
	}

	public class StandardPurchasingModule : IPurchasingModule
	{
		private static StandardPurchasingModule instance;

		public static StandardPurchasingModule Instance()
		{
			return instance ?? (instance = new StandardPurchasingModule());
		}
	}

	public class ConfigurationBuilder
	{
		private readonly List<ProductDefinition> definitions = new List<ProductDefinition>();

		private ConfigurationBuilder() { }

		/// <summary>
		/// Both module arguments are ignored in this stub. Unity IAP builds its store from the
		/// modules it is given.
		/// </summary>
		public static ConfigurationBuilder Instance(IPurchasingModule first, params IPurchasingModule[] rest)
		{
			return new ConfigurationBuilder();
		}

		public HashSet<ProductDefinition> products
		{
			get { return new HashSet<ProductDefinition>(definitions); }
		}

		public ConfigurationBuilder AddProduct(string id, ProductType type)
		{
			definitions.RemoveAll(d => d.id == id);
			definitions.Add(new ProductDefinition(id, type));
			return this;
		}

		internal List<ProductDefinition> Definitions
		{
			get { return definitions; }
		}
	}

	public static class UnityPurchasing
	{
		/// <summary>
		/// Initialisation always succeeds here and OnInitializeFailed is never called, while Unity
		/// IAP reports a failure through it.
		/// </summary>
		public static void Initialize(IStoreListener listener, ConfigurationBuilder builder)
		{
			var store = new StandInStore.Controller(listener, builder.Definitions);
			Engine.NextFrame(() => listener.OnInitialized(store, store));
		}
	}

	/// <summary>The store behind the stand-in. (The stand-in's own.)</summary>
	public static class StandInStore
	{
		/// <summary>
		/// For tests only: when set, the next purchase succeeds (ProcessPurchase with a receipt) instead of
		/// failing; it is cleared by that purchase. Nothing in the game sets it.
		/// </summary>
		public static bool NextPurchaseSucceeds;

		private static int transactions;

		internal sealed class Controller : IStoreController, IExtensionProvider
		{
			private readonly IStoreListener listener;
			private readonly ProductCollection collection;

			internal Controller(IStoreListener listener, List<ProductDefinition> definitions)
			{
				this.listener = listener;
				// Every product gets the same fixed metadata: a price of 0.01 USD, with the id as
				// title and description. Unity IAP fetches these values from the store.
				collection = new ProductCollection(definitions.Select(d => new Product(d,
					new ProductMetadata("$0.01", d.id, d.id, "USD", 0.01m))).ToArray());
			}

			public ProductCollection products
			{
				get { return collection; }
			}

			public void InitiatePurchase(string productId)
			{
				InitiatePurchase(collection.WithID(productId));
			}

			public void InitiatePurchase(Product product)
			{
				if (product == null) return;
				bool paid = NextPurchaseSucceeds;
				NextPurchaseSucceeds = false;
				Engine.NextFrame(() => {
					if (!paid)
					{
						listener.OnPurchaseFailed(product, PurchaseFailureReason.PaymentDeclined);
						return;
					}
					product.transactionID = "StandIn." + (++transactions);
					product.receipt = "{\"Store\":\"fake\",\"TransactionID\":\"" + product.transactionID + "\",\"Payload\":\"ThisIsFakeReceiptData\"}";
					// The PurchaseProcessingResult returned by ProcessPurchase is ignored here. In
					// Unity IAP, a Pending result keeps the purchase open until
					// ConfirmPendingPurchase is called.
					listener.ProcessPurchase(new PurchaseEventArgs(product));
				});
			}

			/// <summary>
			/// Empty in this stub. In Unity IAP it completes a purchase that ProcessPurchase left
			/// pending.
			/// </summary>
			public void ConfirmPendingPurchase(Product product)
			{
			}

			public T GetExtension<T>() where T : IStoreExtension
			{
				// Always gives default(T), which is null for any class or interface type. Unity
				// IAP returns the store's extension object instead.
				return default(T);
			}
		}
	}
}

namespace UnityEngine.Purchasing.Security
{
	/// <summary>Unity IAP's receipt validation namespace, imported by the game; nothing in it is used.</summary>
	internal class CrossPlatformValidator
	{
	}
}
