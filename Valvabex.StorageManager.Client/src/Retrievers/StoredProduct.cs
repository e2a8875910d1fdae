using Valvabex.Products;

namespace Valvabex.StorageManager.Retrievers
{
    /// <summary>
    /// A Product stored in persistent storage managed by a storage manager.
    /// </summary>
    public class StoredProduct : StoredItemRetriever
    {
        /// <param name="UniqueID">May be a string including Guid or Domain name</param>
        /// <param name="Volume">Name of the volume containing the product.</param>
        public StoredProduct(string UniqueID, string Volume) :
            base(new StoredIDRetriever(UniqueID, typeof(IProduct)), Volume) { }

        /// <summary>
        /// Converts by identifier first, then by name; the result is null when no stored Product
        /// matches.
        /// </summary>
        public static implicit operator Product(StoredProduct ThisType)
        { return ThisType.GetMatchingByName<Product>(); }
    }
}
