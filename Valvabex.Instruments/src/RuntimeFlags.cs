using System;

namespace Valvabex.Instruments
{
    /// <summary>
    /// A variable-state flag representing the internal status of the instrument
    /// </summary>
    [Flags]
    public enum RuntimeFlags
    {
        /// <summary>
        /// No special status to be associated with the instrument. It is operating normally
        /// </summary>
        Default=0,
        /// <summary>
        /// A protocol is currently being executed by the instrument. Dependent modules and applications should
        /// heed this status change to determine whether or not to execute any APIs
        /// </summary>
        ProtocolExecutionInProgress = 1,
        /// <summary>
        /// The name AresCSC48.InstrumentProxy gives the same status.
        /// </summary>
        Executing = ProtocolExecutionInProgress,
        /// <summary>
        /// The instrument runs degraded and needs customer support (Valvabex.ProtocolManager.Impl VerifyInstrument reports it).
        /// </summary>
        DeviceDegradedCustomerSupport = 2,
    }
}
