using System;
using System.Runtime.Serialization;

namespace Valvabex.StorageManager.Contracts
{
	/// <summary>
	/// Flag values combine bitwise; Default means no flags are set.
	/// </summary>
	[DataContract]
	[Flags]
	public enum StoredItemAttributes
	{
        /// <summary>
        /// Default List of attribute flags
        /// </summary>
        [EnumMember]
        Default = 0,

        /// <summary>
        /// Flags the item as being saved and immutable
        /// </summary>
        [EnumMember]
        Immutable = 1 << 0,

        /// <summary>
        /// Values are single bits, so new members must use unused bit positions.
        /// </summary>
        [EnumMember]
        LocalContentOptimization = 1 << 1,

        /// <summary>
        /// No flags set; same value as Default
        /// </summary>
        [EnumMember]
        None = 0,

        /// <summary>
        /// Marks a manifest handed back for an item that was not found
        /// </summary>
        [EnumMember]
        Uninitialized = 1 << 2,

        /// <summary>
        /// The item can be read back from its local file (LocalRef tag)
        /// </summary>
        [EnumMember]
        Reproducible = 1 << 3,

        [EnumMember]
        Hidden = 1 << 4,

        [EnumMember]
        Private = 1 << 5,

        [EnumMember]
        ReadOnly = 1 << 6,

        [EnumMember]
        Shared = 1 << 7,

        [EnumMember]
        System = 1 << 8,

    }
}
