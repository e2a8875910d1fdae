/*
 * Exposes the instrument's runtime status flags by reading and writing them straight through the
 * internal proxy's NVS object, so no copy of the flags is held here. IsExecuting sets or clears
 * one bit with a read-modify-write through Runtime, leaving every other bit unchanged.
 */
using Valvabex.Generics;
using Valvabex.Instruments;


namespace Valvabex.Instruments.Ares
{
    /// <summary>
    /// Concrete implementation of IAresInstrumentStatus
    /// </summary>
    public class AresInstrumentStatus : IAresInstrumentStatus
    {
        #region IAresInstrumentStatus

        internal AresInstrumentStatus(IAresInternal InternalProxy)
        {
            m_InternalProxy = Validations.NotNull(InternalProxy, "InternalProxy");
        }

        #endregion

        #region IInstrumentStatus
            
        public Valvabex.Instruments.RuntimeFlags Runtime
        {
            get { return m_InternalProxy.NVS.Runtime; }
            set { m_InternalProxy.NVS.Runtime = value; }
        }

        /// <summary>
        /// Write-only: callers read the bit back through Runtime.
        /// </summary>
        public bool IsExecuting
        {
            set
            {
                if (value)
                {
                    this.Runtime |= RuntimeFlags.IsExecuting;
                }
                else
                {
                    // Example: if Runtime holds IsExecuting plus another flag, assigning false
                    // clears only IsExecuting and the other flag stays set.
                    this.Runtime &= ~RuntimeFlags.IsExecuting;
                }
            }
        }
        
        #endregion

        #region Members

        private IAresInternal m_InternalProxy;

        #endregion
    }
}
