/*
 * Keeps an in-memory map of item manifests keyed by ID, plus an ordered queue of IDs whose
 * manifests were added or changed and still await processing. Add stores a manifest and queues its
 * ID only when the manifest is new or differs by EqualsTo; Remove drops it from both.
 * ExecutePendingUpdates drains the queue in order through a caller's callback, and the first
 * failure stops it with the rest still queued. Every member locks the instance. Only the manifests
 * are serialized, through CacheSerialized; the pending queue is not a data member.
 */
using Valvabex.Generics;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;

namespace Valvabex.StorageManager.Contracts
{
    [DataContract(Namespace = "")]
    public class ManifestCache
    {
        private Dictionary<Guid, StoredItemManifest> m_Cache = new Dictionary<Guid, StoredItemManifest>();
        private List<Guid> m_CachePending = new List<Guid>();

        /// <summary>
        /// Data-contract deserialization skips field initializers, so m_CachePending can be null
        /// after loading; this getter recreates it on demand.
        /// </summary>
        private List<Guid> Pending
        {
            get
            {
                if (m_CachePending == null)
                {
                    m_CachePending = new List<Guid>();
                }

                return m_CachePending;
            }
        }

        public void Add(StoredItemManifest ToAdd)
        {
            lock (this)
            {
                if (m_Cache.ContainsKey(ToAdd.ID))
                {
                    // Re-adding an equal manifest changes nothing and queues nothing. A changed
                    // manifest queues its ID again even if it is already pending, so the queue can
                    // hold duplicates.
                    if (!m_Cache[ToAdd.ID].EqualsTo(ToAdd))
                    {
                        m_Cache[ToAdd.ID] = ToAdd;
                        Pending.Add(ToAdd.ID);
                    }
                }
                else
                {
                    m_Cache.Add(ToAdd.ID, ToAdd);
                    Pending.Add(ToAdd.ID);
                }
            }
        }

        public void Remove(Guid ID)
        {
            lock (this)
            {
                if (m_Cache.ContainsKey(ID))
                {
                    m_Cache.Remove(ID);
                    Pending.Remove(ID);
                }
            }
        }

        public StoredItemManifest this[Guid ID]
        {
            get
            {
                lock (this)
                {
                    StoredItemManifest found;
                    // An absent ID returns null, because TryGetValue leaves found at its default.
                    m_Cache.TryGetValue(ID, out found);
                    return found;
                }
            }
        }

        public StoredItemManifest[] AllItems
        {
            get
            {
                lock (this)
                {
                    return m_Cache.Values.ToArray();
                }
            }
        }

        public StoredItemManifest[] AllPendingUpdates
        {
            get
            {
                lock(this)
                {
                    if (Pending == null || Pending.Count == 0)
                    {
                        return new StoredItemManifest[0];
                    }

                    // Results follow dictionary order, not queue order, and list each manifest
                    // once even if its ID is queued twice.
                    return m_Cache.Values.Where(pair => Pending.Contains(pair.ID)).ToArray();
                }
            }
        }

        public bool ExecutePendingUpdates(Func<Guid, bool> Method)
        {
            lock(this)
            {
                // Example: with queue [A, B, C], Method returns true for A and false for B. A is
                // dequeued, the loop stops with [B, C], and the method returns true to say work
                // remains.
                while(Pending.Count > 0)
                {
                    Guid current = Pending[0];
                    if (!Method(current))
                    {
                        break;
                    }
                    Pending.RemoveAt(0);
                }

                return (Pending.Count > 0);            
            }
        }

        [DataMember]
        private StoredItemManifest[] CacheSerialized
        {
            get
            {
                lock (this)
                {
                    // Fills the array from its end, so entries come out in reverse enumeration
                    // order; the setter does not depend on that order.
                    int index = m_Cache.Count;
                    StoredItemManifest[] serialized = new StoredItemManifest[index];

                    foreach (var pair in m_Cache)
                    {
                        serialized[--index] = pair.Value;
                    }

                    return serialized;
                }
            }

            set
            {
                lock (this)
                {
                    // A new dictionary is needed because m_Cache's initializer does not run on
                    // deserialization. This also discards earlier contents, and a duplicate ID in
                    // the array makes Add throw.
                    m_Cache = new Dictionary<Guid, StoredItemManifest>();

                    foreach (var storedItem in value)
                    {
                        m_Cache.Add(storedItem.ID, storedItem);
                    }
                }
            }
        }
    }
}
