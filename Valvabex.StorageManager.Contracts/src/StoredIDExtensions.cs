/*
 * Reads and writes descriptive tags on an IStoredID. PopulateTags copies a protocol's description,
 * attributes, display name, owner name and modification time into Tags under fixed keys. The
 * accessors read those same keys back and return null or a default value when Tags is null or the
 * key is absent.
 */
using Valvabex.Generics;
using Valvabex.Generics.Extensions;
using Valvabex.Protocols;

namespace Valvabex.StorageManager.Contracts
{
    public static class StoredIDExtensions
    {
        public static void PopulateTags(this IStoredID StoredID, IProtocol Protocol)
        {
            if (Protocol == null)
            {
                return;
            }

            // The description goes through Left(32, "..") before it is stored, so the tag holds a
            // shortened form.
            StoredID.Tags.AddAsParameter("Description", Protocol.MetaData.Description.Left(32, ".."));
            // Stored as an int; IsAttribute later casts the stored value to the requested enum
            // type.
            StoredID.Tags.AddAsParameter("Attributes", (int)(Protocol.Attributes));
            StoredID.Tags.AddAsParameter("DisplayName", Protocol.DisplayName);
            StoredID.Tags.AddAsParameter("OwnerName", Protocol.MetaData.Security.Owner.Name);
            StoredID.Tags.AddAsParameter("DateTimeModified", Protocol.MetaData.Security.Modified);
        }

        public static bool IsAttribute<TEnum> (this IStoredID StoredID, TEnum Attribute) where TEnum:struct, System.IConvertible
        {
            if (StoredID.Tags == null)
            {
                return false;
            }

            // Checked at run time, because the struct and IConvertible constraints also admit
            // types that are not enums.
            Validations.IsTrue(typeof(TEnum).IsEnum, "Invalid Enumeration Type");

            IParameter attributes;
            if(!StoredID.Tags.TryGetValue("Attributes", out attributes))
            {
                return false;
            }

            // For example, with StoredItemAttributes a stored 9 combines Immutable (1) and
            // Reproducible (8).
            return ((TEnum)attributes.Value).IsSet(Attribute);
        }

        public static string Description(this IStoredID StoredID )
        {
            return StoredID.EmbeddedValueAsTypeOf<string>("Description");
        }

        public static string DisplayName(this IStoredID StoredID)
        {
            return StoredID.EmbeddedValueAsTypeOf<string>("DisplayName");
        }

        public static string OwnerName(this IStoredID StoredID)
        {
            return StoredID.EmbeddedValueAsTypeOf<string>("OwnerName");
        }

        public static System.DateTime DateTimeModified(this IStoredID StoredID)
        {
            return StoredID.EmbeddedValueAsValueTypeOf<System.DateTime>("DateTimeModified");
        }

        public static T EmbeddedValueAsTypeOf<T>( this IStoredID StoredID, string key ) where T:class
        {
            IParameter embedded;
            // A missing Tags list or key yields null rather than an exception.
            if (StoredID.Tags == null || !StoredID.Tags.TryGetValue(key, out embedded))
            {
                return null;
            }

            return embedded.AsTypeOf<T>();
        }

        public static T EmbeddedValueAsValueTypeOf<T>( this IStoredID StoredID, string key ) where T : struct
        {
            IParameter embedded;
            if (StoredID.Tags == null || !StoredID.Tags.TryGetValue(key, out embedded))
            {
                // Yields default(T) when the tag is absent, for example DateTime.MinValue from
                // DateTimeModified.
                return new T();
            }

            return embedded.AsValueTypeOf<T>();
        }
    }
}
