// Stand-in for Unity IAP's product catalog (UnityEngine.Purchasing.ProductCatalog): read from the
// TextAsset "IAPProductCatalog" in Resources, as JSON {"products":[{"id":"...","type":0,
// "storeIDs":[{"store":"GooglePlay","id":"..."}],"price":"0.99"}]}. The billing stand-in also
// takes it as its store listing (which products exist and their prices).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace UnityEngine.Purchasing
{
    /// <summary>The products the game sells; an absent catalog is an empty one.</summary>
    public class ProductCatalog
    {
        private readonly List<ProductCatalogItem> _products = new List<ProductCatalogItem>();

        public ICollection<ProductCatalogItem> allProducts
        {
            get { return _products; }
        }

        public static ProductCatalog LoadDefaultCatalog()
        {
            var catalog = new ProductCatalog();
            var asset = Resources.Load<TextAsset>("IAPProductCatalog");
            if (asset == null || string.IsNullOrWhiteSpace(asset.text))
            {
                return catalog;
            }

            JObject json;
            try
            {
                json = JObject.Parse(asset.text);
            }
            catch (JsonException e)
            {
                throw new InvalidDataException("IAPProductCatalog is not valid JSON: " + e.Message, e);
            }

            foreach (var token in json["products"] as JArray ?? new JArray())
            {
                var entry = token as JObject;
                if (entry == null)
                {
                    continue;
                }

                var price = entry["price"] as JValue;
                var item = new ProductCatalogItem
                {
                    id = (string) entry["id"] ?? string.Empty,
                    type = ParseType(entry["type"]),
                    Price = price == null || price.Value == null ? null : Convert.ToString(price.Value, CultureInfo.InvariantCulture)
                };
                foreach (var storeId in entry["storeIDs"] as JArray ?? new JArray())
                {
                    string store = (string) storeId["store"];
                    if (!string.IsNullOrEmpty(store))
                    {
                        item.StoreIds[store] = (string) storeId["id"];
                    }
                }

                catalog._products.Add(item);
            }

            return catalog;
        }

        /// <summary>The type as the catalog stores it, a number; Consumable when absent.</summary>
        private static ProductType ParseType(JToken token)
        {
            int value;
            return token != null && int.TryParse(token.ToString(), NumberStyles.Integer, CultureInfo.InvariantCulture, out value)
                ? (ProductType) value
                : ProductType.Consumable;
        }
    }

    /// <summary>One product of the catalog.</summary>
    public class ProductCatalogItem
    {
        internal readonly Dictionary<string, string> StoreIds = new Dictionary<string, string>();

        public string id;

        public ProductType type;

        /// <summary>The price in US dollars as the catalog writes it ("0.99"), or null.</summary>
        internal string Price;

        /// <summary>The product's id in a store, or null when the catalog gives none.</summary>
        public string GetStoreID(string store)
        {
            string storeId;
            return StoreIds.TryGetValue(store, out storeId) ? storeId : null;
        }
    }
}
