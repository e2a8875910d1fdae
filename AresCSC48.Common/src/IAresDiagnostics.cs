namespace Valvabex.Instruments.Ares
    {
    /// <summary>
    /// This adds the instrument's sensor arrays to the base diagnostics.
    /// </summary>
    public interface IAresDiagnostics : IDiagnostics
        {
        /// <summary>
        /// Opto Interrupter
        /// </summary>
        bool[] OptoInterrupter { get; }

        /// <summary>
        /// Touch Sensors
        /// </summary>
        bool[] TouchSensor { get; }

        IAresInstrumentStatus InstrumentStatus { get; }

        /// <summary>
        /// Motion interlocks (door, touch sensors) armed when true
        /// </summary>
        bool Interlock { get; set; }
        }        
    }
