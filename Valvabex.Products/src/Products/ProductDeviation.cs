/*
 * Flag set returned by ProductSignatures.CompareTo. Identical and Nothing both equal 0, and
 * differences combine bitwise, e.g. Firmware|Calibration = 0x0006.
 */
using System;
using System.Runtime.Serialization;

namespace Valvabex.Products
{
    [Flags]
    [DataContract(Namespace = "")]
    public enum ProductDeviation
    {
        [EnumMember]
        Identical = 0x0,
        [EnumMember]
        Nothing = Identical,
        [EnumMember]
        Info = 0x0001,
        [EnumMember]
        Firmware = 0x0002,
        [EnumMember]
        Calibration = 0x0004,
        [EnumMember]
        NonPlatform = 0x1000,
        [EnumMember]
        Invalid = 0x2000
    };
}
