namespace Valvabex.Instruments.Ares
    {
    /// <summary>
    /// Instrument status with execution flag
    /// </summary>
    public interface IAresInstrumentStatus : IInstrumentStatus
        {
        /// <summary>
        /// This is write-only, so callers can set the flag but not read it through this interface.
        /// </summary>
        bool IsExecuting { set; }
        }
    }
