namespace Valvabex.Instruments.Ares
{
    /// <summary>
    /// The Ares Axes of movement.
    /// </summary>
    public enum AresAxes
    {
        /// <summary>
        /// None is listed first so a default AresAxes value names no axis.
        /// </summary>
        None,
        PlungerBar,
        MagnetBar,
        Tray
    }

    /// <summary>The actual Ares product ID</summary>
    public enum AresInstrumentType
    {
        AresCSC,
        AresRSC
    }
}
