/// The Valvabex.StorageManager.Client.dll assembly: client-side proxy objects

using Valvabex.Protocols;

namespace Valvabex.StorageManager.Retrievers
{
    /// <summary>
    /// A protocol stored in persistent storage managed by a storage manager.
    /// </summary>
    public class StoredProtocol : StoredItemRetriever
    {
        /// <param name="UniqueID">May be a string including Guid or Domain name</param>
        /// <param name="Volume">Name of the volume containing the protocol.</param>
        public StoredProtocol(string UniqueID, string Volume) :
            base(new StoredIDRetriever(UniqueID, typeof(IProtocol)), Volume) { }
        /// <summary>
        /// Get the Protocol associated with the ID
        /// </summary>
        public static implicit operator Protocol(StoredProtocol ThisType)
        {
            Protocol Retrieved = null;
            // Tries the plain Protocol type first and falls back to StyledProtocol only when that
            // lookup yields null.
            Retrieved = ThisType.GetMatchingByName<Protocol>();
            if (Retrieved == null)
                Retrieved = ThisType.GetMatchingByName<Protocols.Sequencer.StyledProtocol>();
            // Null when neither type matches, so callers must check the result before using it.
            return Retrieved;
        }
    }
}
