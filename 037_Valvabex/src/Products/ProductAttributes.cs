using System;
using System.Runtime.Serialization;

namespace Valvabex.Products
{
    /// <summary>
    /// The low bit marks a capability, 0x0100 and 0x0200 mark runtime state, and the high nibble
    /// gives the product kind.
    /// </summary>
    [Flags]
    [DataContract(Namespace = "")]
    public enum ProductAttributes
    {
        [EnumMember]
        Default = 0,
        [EnumMember]
        SupportsDataAcquisition = 0x0001,
        [EnumMember]
        IsInUse = 0x0100,
        /// <summary>
        /// Also used as a ParameterAttributes value for session parameters, so its bit has to stay
        /// in step with that enum.
        /// </summary>
        [EnumMember]
        IsSessionRequested = 0x0200,
        [EnumMember]
        IsVirtual = 0x1000,  // virtual index (e.g. VirtualPlate)
        [EnumMember]
        IsTemplate = 0x2000, // template index (e.g. template file)
        [EnumMember]
        IsPlatform = 0x4000,
        [EnumMember]
        IsSimulator = 0x8000 // Simulator
    };
}
