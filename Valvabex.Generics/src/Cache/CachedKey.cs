/*
 * Cache key whose equality and hash come only from its Guid ID, so subclasses such as
 * CachedKeyMeta with different Meta but the same ID are treated as one key.
 */
using System;
namespace Valvabex.Generics.Cache
{
    public class CachedKey : ICachedKey
    {
        public virtual Guid ID { get; set; }
        public override bool Equals(object obj)
        {
            return (obj as CachedKey).ID == ID;
        }
        public override int GetHashCode()
        {
            return ID.GetHashCode();
        }
    }
}
