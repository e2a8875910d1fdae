using Valvabex.Results;

namespace Valvabex.StorageManager.Retrievers
{
    /// <summary>
    /// A ExporterMetadata stored in persistent storage managed by a storage manager.
    /// </summary>
    public class StoredExporter : StoredItemRetriever
    {
        /// <param name="UniqueID">May be a string including Guid or Domain name</param>
        /// <param name="Volume">Name of the volume containing the exporter.</param>
        public StoredExporter(string UniqueID, string Volume) :
            base(new StoredIDRetriever(UniqueID, typeof(ExporterMetadata)), Volume) { }

        /// <summary>
        /// Converts by identifier first, then by name; the result is null when no stored
        /// ExporterMetadata matches.
        /// </summary>
        public static implicit operator ExporterMetadata(StoredExporter ThisType)
        { return ThisType.GetMatchingByName<ExporterMetadata>(); }
    }
}
