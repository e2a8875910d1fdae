/// The Valvabex.StorageManager.Client.dll assembly: client-side proxy objects

using Valvabex.Generics;
using Valvabex.StorageManager.Contracts;
using System;

namespace Valvabex.StorageManager.Retrievers
{
    /// <summary>
    /// Base abstract type that should be based on when retrieving 
    /// stored objects.
    /// 
    /// The rudimentary interface is to call GetMatching<T>, if it fails, you 
    /// or the storage manager is broken and needs consertation with your favorite
    /// Valvabex employee.
    /// </summary>
    public class StoredItemRetriever
    {
        /// <summary>
        /// Each retriever owns one client bound to Volume, and it is disconnected only when the
        /// finalizer runs.
        /// </summary>
        private Client m_Client;
        private StoredIDRetriever m_ID;
        /// <param name="ID">May be a string containing a GUID or
        /// a 'domain' such as Results.Result</param>
        /// <param name="Volume">Name of the volume to retrieve the object from.</param>
        public StoredItemRetriever(StoredIDRetriever ID, String Volume)
        {
            m_ID = Validations.NotNull(ID, "ID");
            m_Client = new Client(Volume);
        }
        ~StoredItemRetriever()
        {
            if (m_Client != null) m_Client.Disconnect();
        }
        private TRetrieved GetDirect<TRetrieved>(Guid ID) where TRetrieved : new()
        {
            try
            {
                StoredItem Retrieved = null;
                m_Client.Retrieve(ID, out Retrieved);
                // Any failure, including a missing item or a failed conversion, gives default(T)
                // in place of an exception.
                return Retrieved.As<TRetrieved>();
            }
            catch { return default(TRetrieved); }
        }
        private TRetrieved GetFirst<TRetrieved>(EnumerationCriteria Criteria) where TRetrieved : new()
        {
            StoredIDList List = null;
            // Unlike GetDirect, exceptions from enumeration are not caught here and reach the
            // caller.
            m_Client.Enumerate(Criteria, out List);
            if (List.Count == 0) return default(TRetrieved);
            foreach (var Identified in List.Values)
            {
                // Matching is an exact, case-sensitive comparison against the original text from
                // the constructor, not against the Guid.
                if (Identified.Name == (String)m_ID)
                {
                    // Only the first entry whose name matches is fetched, and later duplicates are
                    // never looked at.
                    return GetDirect<TRetrieved>(Identified.ID);
                }
            }
            return default(TRetrieved);
        }
        /// <summary>
        /// May be called with or without criteria, but should always retrieve the correct object
        /// or a default value (null for obj/interface) for the T argument. If you have an exception
        /// or a contract violation when calling this method, the retrieval mechanism is broken and
        /// needs repair. But chancess are the guid in the constructor is wrong and there is no 
        /// protocol available to retrieve.
        /// 
        /// So watch your guids carefully. An exception during retrieval of the protocol
        /// from persistent storage means a big problem, a null assignment means guid probably
        /// wrong.
        /// </summary>
        public TRetrieved GetMatching<TRetrieved>(EnumerationCriteria Criteria = null) where TRetrieved : new()
        {
            if (Criteria != null) return GetFirst<TRetrieved>(Criteria);
            // With no criteria, the implicit conversion turns m_ID into its Guid for a direct
            // lookup.
            return GetDirect<TRetrieved>(m_ID);
        }
        /// <summary>
        /// The guid may actually be a protocol name and any protocol across repertores matches it.
        /// </summary>
        public TRetrieved GetMatchingByName<TRetrieved>() where TRetrieved : new()
        {
            var SearchResults = GetMatching<TRetrieved>();
            // A null check is only meaningful when TRetrieved is a reference type; for value types
            // the fallback is never taken.
            if (SearchResults == null) 
                SearchResults = GetMatching<TRetrieved>
                    (new EnumerationCriteria(typeof(TRetrieved).FullName));
            return SearchResults;
        }
    }
}
