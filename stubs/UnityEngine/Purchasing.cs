// Stand-in for Unity Purchasing (billing). It answers unpaid: every purchase fails with
// PurchaseFailureReason.PaymentDeclined, unless a test's own call sets StandInStore.PayNextPurchase = true, which
// makes the next purchase (only that one) succeed with a Google-Play-shaped receipt.
// StandInStore API (the stand-in's own, not Unity's):
//   AddProduct(id, type, price)        registers a product (price in the store's currency, shown as "$1.99")
//   products                           the registered products (all, WithID(id))
//   Purchase(id, accountId, onPurchased, onFailed)  answered on the next frame through EngineLoop.Post
//   pendingPurchases / ConfirmPendingPurchase(product)  paid products until the game confirms them
//   PayNextPurchase                    test-only switch, see above; Reset() clears everything
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text.Json;

namespace UnityEngine.Purchasing
{
    public enum ProductType
    {
        Consumable = 0,
        NonConsumable = 1,
        Subscription = 2,
    }

    public enum PurchaseFailureReason
    {
        PurchasingUnavailable = 0,
        ExistingPurchasePending = 1,
        ProductUnavailable = 2,
        SignatureInvalid = 3,
        UserCancelled = 4,
        PaymentDeclined = 5,
        DuplicateTransaction = 6,
        Unknown = 7,
    }

    public class ProductDefinition
    {
        public ProductDefinition(string id, ProductType type)
        {
            this.id = id;
            storeSpecificId = id;
            this.type = type;
        }

        public string id { get; }
        public string storeSpecificId { get; }
        public ProductType type { get; }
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

        public string localizedPriceString { get; }
        public string localizedTitle { get; }
        public string localizedDescription { get; }
        public string isoCurrencyCode { get; }
        public decimal localizedPrice { get; }
    }

    public class Product
    {
        internal Product(ProductDefinition definition, ProductMetadata metadata)
        {
            this.definition = definition;
            this.metadata = metadata;
        }

        public ProductDefinition definition { get; }
        public ProductMetadata metadata { get; }
        /// <summary>
        /// Always true in this stub, unlike Unity, where it depends on what the store reports when
        /// purchasing is initialized.
        /// </summary>
        public bool availableToPurchase => true;
        public string transactionID { get; internal set; }
        public string receipt { get; internal set; }
        public bool hasReceipt => !string.IsNullOrEmpty(receipt);
    }

    public class ProductCollection
    {
        private readonly List<Product> m_Products = new List<Product>();

        public Product[] all => m_Products.ToArray();

        public Product WithID(string id)
        {
            return m_Products.Find(p => p.definition.id == id);
        }

        internal void Add(Product product)
        {
            m_Products.RemoveAll(p => p.definition.id == product.definition.id);
            m_Products.Add(product);
        }

        internal void Clear()
        {
            m_Products.Clear();
        }
    }

    public static class StandInStore
    {
        private static readonly List<Product> s_Pending = new List<Product>();

        // Test-only: the next purchase is paid. Set only by a test's own call; reset after that purchase.
        public static bool PayNextPurchase;

        public static ProductCollection products { get; } = new ProductCollection();

        public static Product[] pendingPurchases => s_Pending.ToArray();

        public static Product AddProduct(string id, ProductType type, decimal price)
        {
            var text = "$" + price.ToString("N2", CultureInfo.InvariantCulture);
            var product = new Product(new ProductDefinition(id, type), new ProductMetadata(text, id, id, "USD", price));
            products.Add(product);
            return product;
        }

        public static void Purchase(string productId, string accountId, Action<Product> onPurchased, Action<Product, PurchaseFailureReason> onFailed)
        {
            var product = products.WithID(productId);
            bool pay = PayNextPurchase;
            PayNextPurchase = false;
            EngineLoop.Post(() =>
            {
                if (product == null)
                {
                    onFailed?.Invoke(null, PurchaseFailureReason.ProductUnavailable);
                    return;
                }
                if (!pay)
                {
                    onFailed?.Invoke(product, PurchaseFailureReason.PaymentDeclined);
                    return;
                }
                product.transactionID = "GPA.standin-" + Guid.NewGuid().ToString("N");
                product.receipt = MakeReceipt(product, accountId);
                s_Pending.Add(product);
                onPurchased?.Invoke(product);
            });
        }

        public static void ConfirmPendingPurchase(Product product)
        {
            s_Pending.Remove(product);
        }

        public static void Reset()
        {
            PayNextPurchase = false;
            s_Pending.Clear();
            products.Clear();
        }

        // {"Store":"GooglePlay","TransactionID":...,"Payload":"{\"json\":\"{...}\",\"signature\":\"\"}"}
        private static string MakeReceipt(Product product, string accountId)
        {
            var purchase = JsonSerializer.Serialize(new Dictionary<string, object>
            {
                ["orderId"] = product.transactionID,
                ["packageName"] = Application.identifier,
                ["productId"] = product.definition.id,
                ["purchaseTime"] = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds(),
                ["purchaseState"] = 0,
                ["purchaseToken"] = product.transactionID,
                ["obfuscatedAccountId"] = accountId ?? string.Empty,
                ["acknowledged"] = false,
            });
            // The signature is left empty, so a receipt check that verifies Google Play signatures
            // will reject this receipt.
            var payload = JsonSerializer.Serialize(new Dictionary<string, object> { ["json"] = purchase, ["signature"] = string.Empty });
            return JsonSerializer.Serialize(new Dictionary<string, object>
            {
                ["Store"] = "GooglePlay",
                ["TransactionID"] = product.transactionID,
                ["Payload"] = payload,
            });
        }
    }
}

namespace UnityEngine.Purchasing.Security
{
    // A parsed store receipt (the game's own receipt types implement it).
    public interface IPurchaseReceipt
    {
    }
}
