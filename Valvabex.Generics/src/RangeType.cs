/*
 * Flags that say which ends of a value range are included, serialized as a data contract with an
 * empty namespace.
 */
using System;
using System.Runtime.Serialization;

namespace Valvabex.Generics
{
    [Flags]
    [DataContract(Namespace = "")]
    public enum RangeType : int
    {
        [EnumMember]
        EdgeExclusive = 0,
        [EnumMember]
        MinInclusive = 1,
        /// <summary>A band closed on its left (minimum) edge.</summary>
        FromLeft = MinInclusive,
        [EnumMember]
        MaxInclusive = 2,
        /// <summary>
        /// Equals MinInclusive | MaxInclusive (1 | 2), so both edges are included.
        /// </summary>
        [EnumMember]
        EdgeInclusive = 3,
    }
}
