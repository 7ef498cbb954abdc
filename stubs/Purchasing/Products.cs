// Stand-in for Unity IAP's products (UnityEngine.Purchasing): Product, ProductDefinition,
// ProductMetadata, ProductType and ProductCollection, as the billing stand-in lists them.
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace UnityEngine.Purchasing
{
    /// <summary>The kind of product. The catalog stores it as a number (0 is Consumable).</summary>
    public enum ProductType
    {
        Consumable = 0
    }

    /// <summary>A product's ids; two definitions with the same id are the same product.</summary>
    public class ProductDefinition
    {
        internal ProductDefinition(string id, string storeSpecificId)
        {
            this.id = id;
            StoreSpecificId = storeSpecificId;
        }

        public string id { get; private set; }

        /// <summary>The product's id in the stand-in store (its Google Play id when it has one).</summary>
        internal string StoreSpecificId { get; private set; }

        public override bool Equals(object obj)
        {
            var other = obj as ProductDefinition;
            return other != null && other.id == id;
        }

        public override int GetHashCode()
        {
            return id == null ? 0 : id.GetHashCode();
        }
    }

    /// <summary>What the store says about a product.</summary>
    public class ProductMetadata
    {
        internal ProductMetadata(string localizedPriceString)
        {
            this.localizedPriceString = localizedPriceString;
        }

        /// <summary>The price as the store shows it, e.g. "$0.99"; empty when the store has none.</summary>
        public string localizedPriceString { get; private set; }

        /// <summary>"$0.99" from the catalog's "0.99"; empty when there is no price.</summary>
        internal static ProductMetadata FromCatalogPrice(string price)
        {
            decimal value;
            if (!string.IsNullOrEmpty(price) && decimal.TryParse(price, NumberStyles.Number, CultureInfo.InvariantCulture, out value))
            {
                return new ProductMetadata("$" + value.ToString("0.00", CultureInfo.InvariantCulture));
            }

            return new ProductMetadata(string.Empty);
        }
    }

    /// <summary>A product of the store, with the receipt of its last purchase.</summary>
    public class Product
    {
        internal Product(ProductDefinition definition, ProductMetadata metadata, bool availableToPurchase)
        {
            this.definition = definition;
            this.metadata = metadata;
            this.availableToPurchase = availableToPurchase;
        }

        public ProductDefinition definition { get; private set; }

        public ProductMetadata metadata { get; private set; }

        /// <summary>False for a product the store does not list.</summary>
        public bool availableToPurchase { get; private set; }

        /// <summary>The last purchase's transaction id, or null.</summary>
        public string transactionID { get; internal set; }

        /// <summary>The last purchase's receipt (issued by the billing stand-in), or null.</summary>
        public string receipt { get; internal set; }
    }

    /// <summary>The products the store knows.</summary>
    public class ProductCollection
    {
        private readonly List<Product> _products = new List<Product>();

        internal ProductCollection()
        {
        }

        /// <summary>The product with this id, or null.</summary>
        public Product WithID(string id)
        {
            return _products.FirstOrDefault(p => p.definition.id == id);
        }

        internal bool Contains(Product product)
        {
            return _products.Contains(product);
        }

        internal void Add(Product product)
        {
            _products.Add(product);
        }

        internal int Count
        {
            get { return _products.Count; }
        }
    }
}
