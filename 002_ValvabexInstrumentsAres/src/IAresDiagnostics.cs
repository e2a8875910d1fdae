namespace Valvabex.Instruments.Ares
{
    /// <summary>
    /// The public interface for diagnostics. This may include command execution and tool calls.
    /// </summary>
    public interface IAresDiagnostics
        : Valvabex.Generics.IDiagnostics
    {
        /// <summary>
        /// Gets an array of booleans that determines which of the opto interrupters are actively sensing something.
        /// </summary>
        bool[] OptoInterrupter
        {
            // One entry per opto interrupter, where true means it is sensing something. This
            // interface does not fix the array length.
            get;
        }

        /// <summary>
        /// Gets an array of booleans that determines which of the touch sensors are actively touched.
        /// </summary>
        bool[] TouchSensor
        {
            // One entry per touch sensor, where true means it is touched.
            get;
        }

        /// <summary>
        /// Gets the Instrument Status.
        /// </summary>
        IAresInstrumentStatus InstrumentStatus
        {
            get;
        }
    }
}
