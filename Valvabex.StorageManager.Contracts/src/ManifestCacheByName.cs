using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Valvabex.StorageManager.Contracts
{
    /// <summary>
    /// Representation of all manifest caches in all storage volumes
    /// </summary>
    [DataContract(Namespace = "")]
    public class ManifestCacheByName
    {
        /// <summary>
        /// Volume names are compared case-sensitively by the default dictionary comparer.
        /// </summary>
        public ManifestCacheByName()
        {
            CacheByVolumeName = new Dictionary<string, ManifestCache>();
        }

        /// <summary>
        /// Gets or sets the manifest cache of the named volume; getting creates an empty cache if none exists
        /// </summary>
        public ManifestCache this[string Name]
        {
            get
            {
                lock (this)
                {
                    if (!Has(Name))
                    {
                        CacheByVolumeName.Add(Name, new ManifestCache());
                    }
                    return CacheByVolumeName[Name];
                }
            }

            set
            {
                lock (this)
                {
                    if (Has(Name))
                    {
                        CacheByVolumeName[Name] = value;
                    }
                    else
                    {
                        CacheByVolumeName.Add(Name, value);
                    }
                }
            }
        }

        public bool Has(string Name)
        {
            lock(this)
            {
                return CacheByVolumeName.ContainsKey(Name);
            }
        }

        /// <summary>
        /// Manifest caches keyed by volume name
        /// </summary>
        [DataMember]
        public Dictionary<string, ManifestCache> CacheByVolumeName { get; set; }
    }
}
