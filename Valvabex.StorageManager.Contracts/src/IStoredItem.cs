using Valvabex.Security;
using System;

namespace Valvabex.StorageManager.Contracts
{
    /// <summary>
    /// Object that represents an object store by the Substrate service
    /// </summary>
    public interface IStoredItem:IStoredID, ICloneable
    {
        /// <summary>
        /// Attributes providing control over how data is actually stored
        /// </summary>
        StoredItemAttributes Attributes  { get; set; }

        /// <summary>
        /// Underlying data being stored
        /// </summary>
        byte[] Data { get; set; }

        /// <summary>
        /// Type identifier for this object
        /// </summary>
        Guid TypeID { get; set; }

        /// <summary>
        /// Fully qualified .NET type name for this object
        /// </summary>
        string TypeName { get; set; }

        /// <summary>
        /// Identifer of the parent, if any
        /// </summary>
        Guid ParentID { get; set; }

        /// <summary>
        /// Identity of whomsoever stored the object
        /// </summary>
        Identity Owner  { get; set; }

        /// <summary>
        /// Stores the time at which the item was created
        /// </summary>
        DateTime TimeCreated { get; set; }

        /// <summary>
        /// Stores the time at which the item was modified
        /// </summary>
        DateTime TimeModified { get; set; }

        /// <summary>
        /// Performs a deserializing cast to the requested type
        /// </summary>
        TDeserialized As<TDeserialized>();

        /// <summary>
        /// Checks to see if the object could be cast to the set type
        /// </summary>
        bool Is<TDeserialized>();

        /// <summary>
        /// Updates the underlying serialized data with the passed object;
        /// all other attributes remain the same
        /// </summary>
        void UpdateData(Object data);
    }
}
