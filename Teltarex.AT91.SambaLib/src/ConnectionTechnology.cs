namespace Teltarex.AT91.SambaDeviceLibrary
{
    /// <summary>
    /// Specifies the connection technologies of a device
    /// </summary>
    enum ConnectionTechnology
    {
        /// <summary>
        /// Unknown Connection Technology
        /// </summary>
        Unknown = 0,
        /// <summary>
        /// USB Device
        /// </summary>
        USB = 1,
        /// <summary>
        /// DBGU Based Device
        /// </summary>
        DBGU = 2,

        /// <summary>
        /// Default is an alias of Unknown, with the same value 0, so both compare equal.
        /// </summary>
        Default = Unknown
    }
}
