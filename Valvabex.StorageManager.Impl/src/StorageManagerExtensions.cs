using Valvabex.Generics.Business;
using Valvabex.StorageManager.Contracts;

namespace Valvabex.StorageManager.Impl
{
    public static class StorageManagerExtensions
    {
        /// <summary>
        /// Returns true whether this item is an Audit type (AuditRecord/AuditScope)
        /// </summary>
        public static bool IsAudit (this IStoredItem Item)
        {
            // Exact, case-sensitive full-name match, so derived types and assembly-qualified names
            // are never treated as audit.
            return (Item.TypeName == typeof (AuditRecord).FullName || Item.TypeName == typeof (AuditScope).FullName);
        }
    }
}
