using Valvabex.Generics;
using System;

namespace Valvabex.StorageManager.Retrievers
{
    /// <summary>
    /// Object used to find a unique identifier used to find stored items.
    /// </summary>
    public class StoredIDRetriever
    {
        private String m_UniqueID;
        private Guid GetID(String UniqueID, Type DomainType = null)
        {
            Guid Returned = Guid.Empty;
            // Keeps the raw text for matching by name later, even when it parses as a Guid.
            m_UniqueID = UniqueID;
            // Any parse failure, including a null string, falls through to the domain-name path
            // below.
            try { Returned = new Guid(UniqueID); }
            catch
            {
                // A non-Guid string can only be resolved when a domain type is given, so this
                // throws when DomainType is null.
                Validations.NotNull(DomainType, "DomainType");
                Returned = GuidFactory.FromString(DomainType, UniqueID);
            }
            return Returned;
        }
        private Guid m_ID = Guid.Empty;
        /// <summary>
        /// May be a string including Guid or Domain name 
        /// that will be converted to a proper guid.
        /// </summary>
        public StoredIDRetriever(String UniqueID, Type DomainType = null)
        {
            m_ID = GetID(UniqueID, DomainType);
        }
        public static implicit operator Guid(StoredIDRetriever ThisType) { return ThisType.m_ID; }
        public static implicit operator String(StoredIDRetriever ThisType) { return ThisType.m_UniqueID; }
    }
}
