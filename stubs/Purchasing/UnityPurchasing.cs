// Stand-in for Unity IAP's store (UnityEngine.Purchasing): UnityPurchasing, the store listener and
// controller interfaces, the extensions and the purchase results. A billing stand-in: no store is
// reached; the store's listing is the product catalog, and a purchase is answered unpaid
// (PaymentDeclined) unless a test has armed one with StandInBilling.PayNextPurchase. Every answer
// arrives on the next frame, as the store's do.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine.Purchasing
{
    /// <summary>Why a purchase failed.</summary>
    public enum PurchaseFailureReason
    {
        /// <summary>The store does not list the product.</summary>
        ProductUnavailable,

        /// <summary>The payment was declined: the stand-in's answer to every unarmed purchase.</summary>
        PaymentDeclined,

        UserCancelled
    }

    /// <summary>Why the store could not be set up.</summary>
    public enum InitializationFailureReason
    {
        /// <summary>The store lists none of the registered products.</summary>
        NoProductsAvailable
    }

    /// <summary>What the listener did with a purchase.</summary>
    public enum PurchaseProcessingResult
    {
        Complete
    }

    /// <summary>A completed purchase handed to ProcessPurchase.</summary>
    public class PurchaseEventArgs
    {
        internal PurchaseEventArgs(Product purchasedProduct)
        {
            this.purchasedProduct = purchasedProduct;
        }

        public Product purchasedProduct { get; private set; }
    }

    /// <summary>Receives the store's answers.</summary>
    public interface IStoreListener
    {
        void OnInitialized(IStoreController controller, IExtensionProvider extensions);

        void OnInitializeFailed(InitializationFailureReason error);

        PurchaseProcessingResult ProcessPurchase(PurchaseEventArgs e);

        void OnPurchaseFailed(Product product, PurchaseFailureReason reason);
    }

    /// <summary>The set-up store: its products and purchases.</summary>
    public interface IStoreController
    {
        ProductCollection products { get; }

        void InitiatePurchase(Product product);

        void FetchAdditionalProducts(HashSet<ProductDefinition> products, Action successCallback, Action<InitializationFailureReason> failCallback);
    }

    /// <summary>A store-specific extension.</summary>
    public interface IStoreExtension
    {
    }

    /// <summary>Gives the store-specific extensions.</summary>
    public interface IExtensionProvider
    {
        T GetExtension<T>() where T : IStoreExtension;
    }

    /// <summary>The App Store's extension.</summary>
    public interface IAppleExtensions : IStoreExtension
    {
        void RestoreTransactions(Action<bool> callback);
    }

    /// <summary>Sets up the store.</summary>
    public static class UnityPurchasing
    {
        /// <summary>
        /// On the next frame the listener hears OnInitialized, or OnInitializeFailed
        /// (NoProductsAvailable) when the store lists none of the builder's products.
        /// </summary>
        public static void Initialize(IStoreListener listener, ConfigurationBuilder builder)
        {
            var definitions = builder.products.ToList();
            EngineLoop.Later(() =>
            {
                var controller = new StandInStoreController(listener, ProductCatalog.LoadDefaultCatalog());
                controller.AddProducts(definitions);
                if (!controller.AnyAvailable)
                {
                    listener.OnInitializeFailed(InitializationFailureReason.NoProductsAvailable);
                    return;
                }

                listener.OnInitialized(controller, new StandInExtensionProvider());
            });
        }
    }

    /// <summary>The stand-in store after set-up.</summary>
    internal sealed class StandInStoreController : IStoreController
    {
        private readonly IStoreListener _listener;
        private readonly Dictionary<string, string> _prices = new Dictionary<string, string>();
        private readonly ProductCollection _products = new ProductCollection();

        internal StandInStoreController(IStoreListener listener, ProductCatalog listing)
        {
            _listener = listener;
            foreach (var item in listing.allProducts)
            {
                _prices[item.id] = item.Price;
            }
        }

        public ProductCollection products
        {
            get { return _products; }
        }

        internal bool AnyAvailable { get; private set; }

        /// <summary>Adds the products not known yet; those the listing lacks are unavailable.</summary>
        internal void AddProducts(IEnumerable<ProductDefinition> definitions)
        {
            foreach (var definition in definitions)
            {
                if (_products.WithID(definition.id) != null)
                {
                    continue;
                }

                string price;
                bool listed = _prices.TryGetValue(definition.id, out price);
                _products.Add(new Product(definition, ProductMetadata.FromCatalogPrice(price), listed));
                AnyAvailable |= listed;
            }
        }

        /// <summary>
        /// Unpaid: the listener hears OnPurchaseFailed(PaymentDeclined) on the next frame, unless a
        /// test armed this purchase; then ProcessPurchase gets the product with a receipt.
        /// </summary>
        public void InitiatePurchase(Product product)
        {
            if (product == null)
            {
                Debug.LogWarning("Trying to purchase a null Product");
                return;
            }

            if (!_products.Contains(product) || !product.availableToPurchase)
            {
                EngineLoop.Later(() => _listener.OnPurchaseFailed(product, PurchaseFailureReason.ProductUnavailable));
                return;
            }

            if (!StandInBilling.TakeArmedPurchase())
            {
                EngineLoop.Later(() => _listener.OnPurchaseFailed(product, PurchaseFailureReason.PaymentDeclined));
                return;
            }

            EngineLoop.Later(() =>
            {
                string transactionId = "STANDIN." + Guid.NewGuid().ToString("N");
                product.transactionID = transactionId;
                product.receipt = StandInBilling.IssueReceipt(product.definition.StoreSpecificId, transactionId);
                _listener.ProcessPurchase(new PurchaseEventArgs(product));
            });
        }

        public void FetchAdditionalProducts(HashSet<ProductDefinition> products, Action successCallback, Action<InitializationFailureReason> failCallback)
        {
            var definitions = products.ToList();
            EngineLoop.Later(() =>
            {
                AddProducts(definitions);
                if (successCallback != null)
                {
                    successCallback();
                }
            });
        }
    }

    internal sealed class StandInExtensionProvider : IExtensionProvider
    {
        private readonly StandInAppleExtensions _apple = new StandInAppleExtensions();

        public T GetExtension<T>() where T : IStoreExtension
        {
            return _apple is T extension ? extension : default(T);
        }
    }

    /// <summary>Nothing was bought before, so a restore finds nothing and succeeds.</summary>
    internal sealed class StandInAppleExtensions : IAppleExtensions
    {
        public void RestoreTransactions(Action<bool> callback)
        {
            EngineLoop.Later(() =>
            {
                if (callback != null)
                {
                    callback(true);
                }
            });
        }
    }
}
