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
        IsSimulator = 0x8000, // Simulator

        // Names callers use: the same bits under another name, then further capabilities (low
        // byte), runtime states (0x0400, 0x0800) and kinds (above 0xFFFF).
        [EnumMember]
        None = Default,
        [EnumMember]
        InUse = IsInUse,
        [EnumMember]
        Template = IsTemplate,
        [EnumMember]
        Platform = IsPlatform,
        [EnumMember]
        Simulator = IsSimulator,
        [EnumMember]
        NoInstrumentProxy = 0x0002,
        [EnumMember]
        ViewInherit = 0x0004,
        [EnumMember]
        IsShared = 0x0008,
        [EnumMember]
        IsManaged = 0x0010,
        [EnumMember]
        EnableSessionFastRecycle = 0x0020,
        [EnumMember]
        EnableSessionAppDomainCaching = 0x0040,
        [EnumMember]
        EnableSessionInMemoryCaching = 0x0080,
        /// <summary>
        /// Claimed by a user client's session: the product is in use.
        /// </summary>
        [EnumMember]
        BUSYUSERCLIENT = IsInUse,
        /// <summary>
        /// Claimed by the instrument driver's session.
        /// </summary>
        [EnumMember]
        BUSYDRIVER = 0x0400,
        [EnumMember]
        WasPersisted = 0x0800,
        [EnumMember]
        System = 0x10000,
        [EnumMember]
        Disabled = 0x20000,
        /// <summary>
        /// Never written to storage.
        /// </summary>
        [EnumMember]
        Volatile = 0x40000,
        [EnumMember]
        VOLATILE = Volatile,
        [EnumMember]
        DRIVER = 0x80000,
        [EnumMember]
        Collector = 0x100000,
        [EnumMember]
        Subscriber = 0x200000,
        [EnumMember]
        Analytical = 0x400000,
        [EnumMember]
        Consumable = 0x800000,
        [EnumMember]
        Thermocycler = 0x1000000
    };
}
