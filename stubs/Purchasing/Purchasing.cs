// Stand-in for Unity IAP (UnityEngine.Purchasing): the store answers unpaid. It initializes with the products it is given, no product has a receipt, a purchase fails; only a test's own MarkBought call gives a product a receipt.
using System;
using System.Collections.Generic;

namespace UnityEngine.Purchasing
{
    public enum ProductType
    {
        Subscription,
    }

    public enum PurchaseProcessingResult
    {
        Complete,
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

    /// <summary>Never raised by this stand-in: the store always initializes.</summary>
    public enum InitializationFailureReason
    {
    }

    /// <summary>Store names as they appear in a receipt's "Store" field.</summary>
    public static class GooglePlay { public const string Name = "GooglePlay"; }
    public static class AppleAppStore { public const string Name = "AppleAppStore"; }
    public static class AmazonApps { public const string Name = "AmazonApps"; }
    public static class MacAppStore { public const string Name = "MacAppStore"; }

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

    public class StandardPurchasingModule
    {
        private static StandardPurchasingModule s_instance;

        public static StandardPurchasingModule Instance()
        {
            if (s_instance == null)
            {
                s_instance = new StandardPurchasingModule();
            }
            return s_instance;
        }
    }

    /// <summary>Store-specific ids of one product; the store stand-in uses the product's own id.</summary>
    public class IDs
    {
        public void Add(string id, params string[] stores)
        {
        }
    }

    public class ProductDefinition
    {
        public ProductDefinition(string id, string storeSpecificId)
        {
            this.id = id;
            this.storeSpecificId = storeSpecificId;
        }

        public string id { get; private set; }
        public string storeSpecificId { get; private set; }
    }

    public class ConfigurationBuilder
    {
        private ConfigurationBuilder(StandardPurchasingModule module)
        {
            products = new HashSet<ProductDefinition>();
        }

        public static ConfigurationBuilder Instance(StandardPurchasingModule module)
        {
            return new ConfigurationBuilder(module);
        }

        public HashSet<ProductDefinition> products { get; private set; }

        /// <summary>
        /// There is no real store here, so no store is chosen and the store-specific id is the
        /// product id itself. A second definition of the same id replaces the first.
        /// </summary>
        public ConfigurationBuilder AddProduct(string id, ProductType type, IDs storeIDs)
        {
            products.RemoveWhere(p => p.id == id);
            products.Add(new ProductDefinition(id, id));
            return this;
        }
    }

    /// <summary>Price data a store reports. This stand-in has no store, so it never makes one.</summary>
    public class ProductMetadata
    {
        public string localizedPriceString { get; private set; }
        public decimal localizedPrice { get; private set; }
        public string isoCurrencyCode { get; private set; }
    }

    public class Product
    {
        internal Product(ProductDefinition definition)
        {
            this.definition = definition;
            availableToPurchase = true;
        }

        public ProductDefinition definition { get; private set; }

        /// <summary>Null: there is no store to report prices.</summary>
        public ProductMetadata metadata { get; private set; }

        public bool availableToPurchase { get; private set; }

        /// <summary>Null unless a test marked the product bought.</summary>
        public string receipt { get; internal set; }

        public bool hasReceipt { get { return !string.IsNullOrEmpty(receipt); } }
    }

    public class ProductCollection
    {
        private readonly List<Product> m_products = new List<Product>();

        internal ProductCollection(IEnumerable<ProductDefinition> definitions)
        {
            foreach (ProductDefinition definition in definitions)
            {
                m_products.Add(new Product(definition));
            }
        }

        public Product[] all { get { return m_products.ToArray(); } }

        public Product WithID(string id)
        {
            return m_products.Find(p => p.definition.id == id || p.definition.storeSpecificId == id);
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

    public static class UnityPurchasing
    {
        /// <summary>
        /// Initializes at once with the products the builder holds and hands the listener the
        /// controller and its extensions.
        /// </summary>
        public static void Initialize(IStoreListener listener, ConfigurationBuilder builder)
        {
            StoreController controller = new StoreController(listener, builder.products);
            listener.OnInitialized(controller, new StoreExtensionProvider(controller));
        }
    }

    /// <summary>The stand-in store: nothing is paid, so a purchase fails.</summary>
    public class StoreController : IStoreController
    {
        private static readonly HashSet<string> s_boughtProductIds = new HashSet<string>();

        private readonly IStoreListener m_listener;

        internal StoreController(IStoreListener listener, IEnumerable<ProductDefinition> definitions)
        {
            m_listener = listener;
            products = new ProductCollection(definitions);
            foreach (Product product in products.all)
            {
                if (IsBought(product))
                {
                    product.receipt = MakeReceipt(product);
                }
            }
        }

        public ProductCollection products { get; private set; }

        /// <summary>
        /// Stand-in only, for tests: marks a product id as bought, so products with that id get a
        /// receipt (from the next Initialize) and a purchase of it reaches ProcessPurchase. The
        /// receipt is the stand-in's own and no validator accepts it.
        /// </summary>
        public static void MarkBought(string productId)
        {
            lock (s_boughtProductIds)
            {
                s_boughtProductIds.Add(productId);
            }
        }

        /// <summary>Stand-in only, for tests: forgets every MarkBought.</summary>
        public static void ClearBought()
        {
            lock (s_boughtProductIds)
            {
                s_boughtProductIds.Clear();
            }
        }

        public void InitiatePurchase(Product product)
        {
            if (product == null || products.WithID(product.definition.id) == null)
            {
                m_listener.OnPurchaseFailed(product, PurchaseFailureReason.ProductUnavailable);
                return;
            }

            if (!IsBought(product))
            {
                // No payment system: nothing gets paid.
                m_listener.OnPurchaseFailed(product, PurchaseFailureReason.PurchasingUnavailable);
                return;
            }

            product.receipt = MakeReceipt(product);
            m_listener.ProcessPurchase(new PurchaseEventArgs(product));
        }

        internal void Restore()
        {
            foreach (Product product in products.all)
            {
                if (IsBought(product))
                {
                    product.receipt = MakeReceipt(product);
                    m_listener.ProcessPurchase(new PurchaseEventArgs(product));
                }
            }
        }

        private static bool IsBought(Product product)
        {
            lock (s_boughtProductIds)
            {
                return s_boughtProductIds.Contains(product.definition.id) ||
                       s_boughtProductIds.Contains(product.definition.storeSpecificId);
            }
        }

        private static string MakeReceipt(Product product)
        {
            Dictionary<string, object> receipt = new Dictionary<string, object>();
            receipt["Store"] = "StandIn";
            receipt["TransactionID"] = Guid.NewGuid().ToString("N");
            receipt["Payload"] = string.Empty;
            return Newtonsoft.Json.JsonConvert.SerializeObject(receipt);
        }
    }

    internal class StoreExtensionProvider : IExtensionProvider, IAppleExtensions
    {
        private readonly StoreController m_controller;

        internal StoreExtensionProvider(StoreController controller)
        {
            m_controller = controller;
        }

        public T GetExtension<T>() where T : IStoreExtension
        {
            if (this is T)
            {
                return (T)(object)this;
            }
            return default(T);
        }

        /// <summary>Re-delivers what a test marked bought, then reports the restore finished.</summary>
        public void RestoreTransactions(Action<bool> callback)
        {
            m_controller.Restore();
            if (callback != null)
            {
                callback(true);
            }
        }
    }

    /// <summary>Reads a subscription's dates from a store receipt. No store receipt exists here.</summary>
    public class SubscriptionManager
    {
        private readonly Product m_product;

        public SubscriptionManager(Product product, string introPriceJson)
        {
            m_product = product;
        }

        public SubscriptionInfo getSubscriptionInfo()
        {
            throw new NotSupportedException("No store receipt to read for " + m_product.definition.id + ": there is no store in this build.");
        }
    }

    public class SubscriptionInfo
    {
        private readonly DateTime m_expireDate;

        public DateTime getExpireDate()
        {
            return m_expireDate;
        }
    }
}
