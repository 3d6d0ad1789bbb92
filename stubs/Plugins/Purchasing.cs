// Stand-in for the engine's in-app purchase module (codeless store listener and products).
// No store here: every product answers unpaid. The receipt is a private field that nothing in this
// stand-in sets; only test code can set it, by reflection.
using System.Collections.Generic;

namespace UnityEngine.Purchasing
{
    public class Product
    {
        string receipt;

        internal Product() { }

        public bool hasReceipt => receipt != null;
    }

    public class CodelessIAPStoreListener
    {
        static readonly CodelessIAPStoreListener instance = new CodelessIAPStoreListener();
        readonly Dictionary<string, Product> products = new Dictionary<string, Product>();

        CodelessIAPStoreListener() { }

        public static CodelessIAPStoreListener Instance => instance;

        // The same Product object for the same id each time.
        public Product GetProduct(string productId)
        {
            if (!products.TryGetValue(productId, out Product product))
            {
                product = new Product();
                products[productId] = product;
            }
            return product;
        }
    }
}
