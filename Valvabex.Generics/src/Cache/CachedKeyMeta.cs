using System;
namespace Valvabex.Generics.Cache
{
    /// <summary>
    /// Key carrying extra metadata; Meta takes no part in equality or hashing, so it does not
    /// distinguish keys.
    /// </summary>
    public class CachedKeyMeta : CachedKey
    {
        private CachedKeyMeta(Object Metadata = null)
        {
            Meta = Metadata;
        }
        /// <summary>
        /// The ID is assigned after the private constructor sets Meta.
        /// </summary>
        public CachedKeyMeta(Guid ID, Object Metadata = null)
            : this(Metadata)
        {
            base.ID = ID;
        }
        /// <summary>
        /// Arbitrary object which serves to outline the reasons behind the key's existence.
        /// </summary>
        public object Meta { get; set; }
    }
}
