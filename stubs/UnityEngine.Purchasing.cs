// Stand-in for Unity IAP (UnityEngine.Purchasing): a store that lists each product with a price
// and a currency code, and answers every purchase unpaid unless a test's own call has set
// StandInStore.pays.
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine.Purchasing
{
    public enum ProductType
    {
        Consumable
    }

    public enum PurchaseProcessingResult
    {
        Complete
    }

    public enum PurchaseFailureReason
    {
        PaymentDeclined
    }

    public enum InitializationFailureReason
    {
        PurchasingUnavailable
    }

    public class ProductDefinition
    {
        public string id;
    }

    public class ProductMetadata
    {
        public decimal localizedPrice;
        public string isoCurrencyCode;
    }

    public class Product
    {
        public ProductDefinition definition;
        public ProductMetadata metadata;
    }

    public class ProductCollection
    {
        internal List<Product> all = new List<Product>();

        public Product WithID(string id)
        {
            return all.FirstOrDefault(p => p.definition.id == id);
        }
    }

    public class PurchaseEventArgs
    {
        public Product purchasedProduct;
    }

    public interface IExtensionProvider
    {
    }

    public interface IStoreController
    {
        ProductCollection products { get; }
        void InitiatePurchase(Product product);
    }

    public interface IStoreListener
    {
        void OnInitialized(IStoreController controller, IExtensionProvider extensions);
        void OnInitializeFailed(InitializationFailureReason error);
        PurchaseProcessingResult ProcessPurchase(PurchaseEventArgs e);
        void OnPurchaseFailed(Product i, PurchaseFailureReason p);
    }

    public class StandardPurchasingModule
    {
        public static StandardPurchasingModule Instance()
        {
            return new StandardPurchasingModule();
        }
    }

    public class ConfigurationBuilder
    {
        internal List<string> ids = new List<string>();

        public static ConfigurationBuilder Instance(StandardPurchasingModule first)
        {
            return new ConfigurationBuilder();
        }

        public ConfigurationBuilder AddProduct(string id, ProductType type)
        {
            ids.Add(id);
            return this;
        }
    }

    /// <summary>
    /// The stand-in store: prices go up by 1.00 USD a product from 0.99; it pays only when a
    /// test has set pays.
    /// </summary>
    public class StandInStore : IStoreController, IExtensionProvider
    {
        public static bool pays;
        private IStoreListener listener;

        public ProductCollection products { get; } = new ProductCollection();

        internal StandInStore(IStoreListener listener, IEnumerable<string> ids)
        {
            this.listener = listener;
            foreach (string id in ids)
            {
                ProductMetadata price = new ProductMetadata { localizedPrice = 0.99m + products.all.Count, isoCurrencyCode = "USD" };
                products.all.Add(new Product { definition = new ProductDefinition { id = id }, metadata = price });
            }
        }

        public void InitiatePurchase(Product product)
        {
            if (pays)
            {
                Engine.Log("[purchase] " + product.definition.id + ": paid");
                // The listener is called before InitiatePurchase returns, and its result is
                // dropped; Unity calls back later and keeps a purchase answered Pending open.
                listener.ProcessPurchase(new PurchaseEventArgs { purchasedProduct = product });
            }
            else
            {
                Engine.Log("[purchase] " + product.definition.id + ": " + PurchaseFailureReason.PaymentDeclined);
                listener.OnPurchaseFailed(product, PurchaseFailureReason.PaymentDeclined);
            }
        }
    }

    public static class UnityPurchasing
    {
        public static void Initialize(IStoreListener listener, ConfigurationBuilder builder)
        {
            // OnInitialized runs before Initialize returns; Unity calls it later, once the store
            // has answered.
            StandInStore store = new StandInStore(listener, builder.ids);
            listener.OnInitialized(store, store);
        }
    }
}
