namespace Valvabex.Instruments.Ares
{
    /// <summary>
    /// Indicates the type of the tray.
    /// </summary>
    public enum TrayType
    {
        ///<summary>
        /// Tray is located at the back of the Ares instrument.
        ///</summary>
        Back,
        
        ///<summary>
        /// Tray is located at the front of the Ares instrument.
        ///</summary>
        Front
    }
}
