// Stand-in for Unity IAP's configuration (UnityEngine.Purchasing): ConfigurationBuilder,
// StandardPurchasingModule, IDs and the store names, part of a billing stand-in that answers
// unpaid.
using System.Collections.Generic;

namespace UnityEngine.Purchasing
{
    /// <summary>A purchasing module handed to ConfigurationBuilder.Instance.</summary>
    public interface IPurchasingModule
    {
    }

    /// <summary>The module of the stand-in store: the billing stand-in of this process.</summary>
    public class StandardPurchasingModule : IPurchasingModule
    {
        private StandardPurchasingModule()
        {
        }

        public static StandardPurchasingModule Instance()
        {
            return new StandardPurchasingModule();
        }
    }

    /// <summary>The products to register with the store.</summary>
    public class ConfigurationBuilder
    {
        private readonly HashSet<ProductDefinition> _products = new HashSet<ProductDefinition>();

        private ConfigurationBuilder()
        {
        }

        public static ConfigurationBuilder Instance(IPurchasingModule module)
        {
            return new ConfigurationBuilder();
        }

        public HashSet<ProductDefinition> products
        {
            get { return _products; }
        }

        /// <summary>Registers a product; its id in the stand-in store is the Google Play one if given.</summary>
        public ConfigurationBuilder AddProduct(string id, ProductType type, IDs storeIDs)
        {
            string storeId = storeIDs != null ? storeIDs.Get(GooglePlay.Name) ?? storeIDs.Get(AppleAppStore.Name) : null;
            _products.Add(new ProductDefinition(id, string.IsNullOrEmpty(storeId) ? id : storeId));
            return this;
        }
    }

    /// <summary>A product's ids in each store.</summary>
    public class IDs
    {
        private readonly Dictionary<string, string> _byStore = new Dictionary<string, string>();

        public void Add(string id, params string[] stores)
        {
            foreach (var store in stores)
            {
                _byStore[store] = id;
            }
        }

        internal string Get(string store)
        {
            string id;
            return _byStore.TryGetValue(store, out id) ? id : null;
        }
    }

    /// <summary>The Google Play store's name.</summary>
    public static class GooglePlay
    {
        public const string Name = "GooglePlay";
    }

    /// <summary>The Apple App Store's name.</summary>
    public static class AppleAppStore
    {
        public const string Name = "AppleAppStore";
    }
}
