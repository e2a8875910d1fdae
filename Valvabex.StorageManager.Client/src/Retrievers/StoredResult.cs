using Valvabex.Results;

namespace Valvabex.StorageManager.Retrievers
{
    /// <summary>
    /// A Result stored in persistent storage managed by a storage manager.
    /// </summary>
    public class StoredResult : StoredItemRetriever
    {
        /// <param name="UniqueID">May be a string including Guid or Domain name</param>
        /// <param name="Volume">Name of the volume containing the result.</param>
        public StoredResult(string UniqueID, string Volume) :
            base(new StoredIDRetriever(UniqueID, typeof(Result)), Volume) { }

        /// <summary>
        /// Converts by identifier first, then by name; the result is null when no stored Result
        /// matches.
        /// </summary>
        public static implicit operator Result(StoredResult ThisType)
        { return ThisType.GetMatchingByName<Result>(); }
    }
}
