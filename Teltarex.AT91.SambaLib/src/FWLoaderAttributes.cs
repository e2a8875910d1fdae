using System;

namespace Teltarex.AT91.SambaDeviceLibrary
{
    /// <summary>
    /// Defines behavior of FWLoader
    /// </summary>
    [Flags]
    public enum FWLoaderAttributes
    {
        /// <summary>
        /// None - Do not modify behavior
        /// </summary>
        None = 0,
        /// <summary>
        /// EraseAllFlash - Erases Entire Flash before Loading
        /// </summary>
        EraseAllFlash = 1,
        /// <summary>
        /// Lock - Locks Program after Loading
        /// </summary>
        Lock = 2,
        /// <summary>
        /// Reset - Reset Device after Loading
        /// </summary>
        ResetAfterLoad = 4,
        /// <summary>
        /// SetSecurityBit - Enable Security Bit
        /// </summary>
        SetSecurityBit = 8,
        /// <summary>
        /// Verify - Verify All Data Transmitted
        /// </summary>
        Verify = 16,

        /// <summary>
        /// Default is ResetAfterLoad alone. The flags combine with |, for example Verify |
        /// ResetAfterLoad is 20.
        /// </summary>
        Default = ResetAfterLoad
    }
}
