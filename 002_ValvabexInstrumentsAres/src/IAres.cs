namespace Valvabex.Instruments.Ares
{
    /// <summary>
    /// The standard Ares interface.
    /// </summary>
    public interface IAres
        : Valvabex.Generics.IFlowControl
    {
        /// <summary>
        /// Gets the diagnostics manager for the system.
        /// </summary>
        IAresDiagnostics Diagnostics
        {
            // Every member is get-only, so callers reach components through these properties but
            // cannot replace them.
            get;
        }

        /// <summary>The heater interface</summary>
        IHeater Heater
        {
            get;
        }

        /// <summary>The UV Lamp interface</summary>
        ILamp UVLamp
        {
            get;
        }

        /// <summary>The tray interface</summary>
        ITray Tray
        {
            get;
        }

        /// <summary>The plunger bar interface</summary>
        IPlungerBar PlungerBar
        {
            get;
        }

        /// <summary>The magnet bar interface</summary>
        IMagnetBar MagnetBar
        {
            get;
        }

        /// <summary>The plunger and magnet bars interface</summary>
        IPlungerAndMagnetBars PlungerAndMagnetBars
        {
            // Offered alongside PlungerBar and MagnetBar, so the two bars can be reached
            // separately or as one pair.
            get;
        }

        /// <summary>The door interface</summary>
        IDoor Door
        {
            get;
        }
    }
}
