// Stand-in for the Unity in-app purchasing API (not the real one): a billing stand-in whose
// purchases answer unpaid (OnPurchaseFailed with PaymentDeclined). Only a test's own call to
// UnityEngine.Purchasing.StandIn.StoreStandIn.ApproveNextPurchase() lets one purchase through.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Text.Encodings.Web;
using System.Text.Json;
using UnityEngine.Purchasing.StandIn;
using UnityEngine.StandIn;

namespace UnityEngine.Purchasing
{
    public enum ProductType
    {
        Consumable,
        Subscription
    }

    public enum PurchaseProcessingResult
    {
        Pending
    }

    public enum PurchaseFailureReason
    {
        ProductUnavailable,
        PaymentDeclined
    }

    public enum InitializationFailureReason
    {
        PurchasingUnavailable,
        NoProductsAvailable,
        AppNotKnown
    }

    public interface IStoreListener
    {
        void OnInitialized(IStoreController controller, IExtensionProvider extensions);
        void OnInitializeFailed(InitializationFailureReason error);
        void OnInitializeFailed(InitializationFailureReason error, string message);
        PurchaseProcessingResult ProcessPurchase(PurchaseEventArgs purchaseEvent);
        void OnPurchaseFailed(Product product, PurchaseFailureReason failureReason);
    }

    public interface IStoreController
    {
        void InitiatePurchase(string productId);
        void ConfirmPendingPurchase(Product product);
    }

    public interface IExtensionProvider
    {
    }

    public interface IPurchasingModule
    {
    }

    public sealed class StandardPurchasingModule : IPurchasingModule
    {
        private static readonly StandardPurchasingModule _instance = new StandardPurchasingModule();

        private StandardPurchasingModule()
        {
        }

        public static StandardPurchasingModule Instance()
        {
            return _instance;
        }
    }

    public static class AppleAppStore
    {
        public const string Name = "AppleAppStore";
    }

    public static class GooglePlay
    {
        public const string Name = "GooglePlay";
    }

    /// <summary>A product's ids per store: Add(id, storeName), or the initializer { { id, storeName } }.</summary>
    public class IDs : IEnumerable<KeyValuePair<string, string>>
    {
        private readonly Dictionary<string, string> _idByStore = new Dictionary<string, string>();

        public void Add(string id, string store)
        {
            _idByStore[store] = id;
        }

        public IEnumerator<KeyValuePair<string, string>> GetEnumerator()
        {
            return _idByStore.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        internal string IdFor(string store)
        {
            return _idByStore.TryGetValue(store, out var id) ? id : null;
        }
    }

    public class ConfigurationBuilder
    {
        internal readonly List<ProductDefinition> Products = new List<ProductDefinition>();

        private ConfigurationBuilder()
        {
        }

        public static ConfigurationBuilder Instance(IPurchasingModule first)
        {
            return new ConfigurationBuilder();
        }

        /// <summary>Adds (or replaces) a product; its storeSpecificId is its id for the current platform's store.</summary>
        public ConfigurationBuilder AddProduct(string id, ProductType type, IDs storeIDs)
        {
            string storeSpecificId = null;
            var store = StoreStandIn.CurrentStoreName();
            if (store != null && storeIDs != null)
            {
                storeSpecificId = storeIDs.IdFor(store);
            }
            Products.RemoveAll(p => p.id == id);
            Products.Add(new ProductDefinition(id, storeSpecificId ?? id, type));
            return this;
        }
    }

    public class ProductDefinition
    {
        internal ProductDefinition(string id, string storeSpecificId, ProductType type)
        {
            this.id = id;
            this.storeSpecificId = storeSpecificId;
            this.type = type;
        }

        public string id { get; }
        public string storeSpecificId { get; }
        public ProductType type { get; }
    }

    public class Product
    {
        internal Product(ProductDefinition definition, string receipt)
        {
            this.definition = definition;
            this.receipt = receipt;
        }

        public ProductDefinition definition { get; }
        public string receipt { get; }
    }

    public class PurchaseEventArgs
    {
        internal PurchaseEventArgs(Product purchasedProduct)
        {
            this.purchasedProduct = purchasedProduct;
        }

        public Product purchasedProduct { get; }
    }

    public static class UnityPurchasing
    {
        /// <summary>
        /// Hands the listener a controller when the builder has products, else reports
        /// NoProductsAvailable. Both happen before this returns.
        /// </summary>
        public static void Initialize(IStoreListener listener, ConfigurationBuilder builder)
        {
            if (listener == null)
            {
                throw new ArgumentNullException(nameof(listener));
            }
            if (builder == null || builder.Products.Count == 0)
            {
                listener.OnInitializeFailed(InitializationFailureReason.NoProductsAvailable);
                return;
            }
            var controller = new StandInStoreController(listener, builder.Products.ToList());
            listener.OnInitialized(controller, controller);
        }
    }

    internal sealed class StandInStoreController : IStoreController, IExtensionProvider
    {
        private readonly IStoreListener _listener;
        private readonly List<ProductDefinition> _products;

        internal StandInStoreController(IStoreListener listener, List<ProductDefinition> products)
        {
            _listener = listener;
            _products = products;
        }

        public void InitiatePurchase(string productId)
        {
            var definition = _products.FirstOrDefault(p => p.id == productId);
            if (definition == null)
            {
                // No such product in the catalogue: there is no Product to hand back.
                _listener.OnPurchaseFailed(null, PurchaseFailureReason.ProductUnavailable);
                return;
            }
            if (!StoreStandIn.TakeApproval())
            {
                _listener.OnPurchaseFailed(new Product(definition, null), PurchaseFailureReason.PaymentDeclined);
                return;
            }
            var product = new Product(definition, StoreStandIn.MakeReceipt(definition));
            StoreStandIn.AddPending(product);
            _listener.ProcessPurchase(new PurchaseEventArgs(product));
        }

        public void ConfirmPendingPurchase(Product product)
        {
            StoreStandIn.Confirm(product);
        }
    }
}

namespace UnityEngine.Purchasing.StandIn
{
    /// <summary>What tests use to drive and read the billing stand-in.</summary>
    public static class StoreStandIn
    {
        private static readonly List<Product> _pending = new List<Product>();
        private static readonly List<Product> _confirmed = new List<Product>();
        private static bool _approveNext;
        // Quotes inside the nested JSON strings come out as \" rather than \u0022.
        private static readonly JsonSerializerOptions _json = new JsonSerializerOptions { Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping };

        /// <summary>The next InitiatePurchase (one only) is paid and delivered to ProcessPurchase.</summary>
        public static void ApproveNextPurchase()
        {
            _approveNext = true;
        }

        /// <summary>Purchases confirmed with ConfirmPendingPurchase, oldest first.</summary>
        public static IReadOnlyList<Product> ConfirmedPurchases
        {
            get { return _confirmed.ToArray(); }
        }

        /// <summary>Clears approvals, pending and confirmed purchases.</summary>
        public static void Reset()
        {
            _approveNext = false;
            _pending.Clear();
            _confirmed.Clear();
        }

        internal static bool TakeApproval()
        {
            var approved = _approveNext;
            _approveNext = false;
            return approved;
        }

        internal static void AddPending(Product product)
        {
            _pending.Add(product);
        }

        /// <summary>Only a purchase this stand-in delivered and has not yet confirmed is recorded.</summary>
        internal static void Confirm(Product product)
        {
            if (product != null && _pending.Remove(product))
            {
                _confirmed.Add(product);
            }
        }

        internal static string CurrentStoreName()
        {
            switch (EngineLoop.Platform)
            {
                case RuntimePlatform.Android:
                    return GooglePlay.Name;
                case RuntimePlatform.IPhonePlayer:
                    return AppleAppStore.Name;
                default:
                    return null;
            }
        }

        /// <summary>
        /// A receipt in the store's shape. Google Play: Payload is a JSON string holding "json"
        /// (itself a JSON string with purchaseToken, packageName, productId) and "signature".
        /// Apple: Payload is base64 text.
        /// </summary>
        internal static string MakeReceipt(ProductDefinition definition)
        {
            var transactionId = "standin-" + Guid.NewGuid().ToString("N");
            var store = CurrentStoreName();
            string payload;
            if (store == GooglePlay.Name)
            {
                var purchase = JsonSerializer.Serialize(new Dictionary<string, string>
                {
                    { "orderId", transactionId },
                    { "purchaseToken", "standin-token-" + Guid.NewGuid().ToString("N") },
                    { "packageName", "standin.app" },
                    { "productId", definition.storeSpecificId }
                }, _json);
                payload = JsonSerializer.Serialize(new Dictionary<string, string>
                {
                    { "json", purchase },
                    { "signature", "standin-signature" }
                }, _json);
            }
            else
            {
                payload = Convert.ToBase64String(Encoding.UTF8.GetBytes("standin-receipt " + transactionId + " " + definition.storeSpecificId));
            }
            return JsonSerializer.Serialize(new Dictionary<string, string>
            {
                { "Store", store },
                { "TransactionID", transactionId },
                { "Payload", payload }
            }, _json);
        }
    }
}
