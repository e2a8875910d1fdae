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

    }
}
