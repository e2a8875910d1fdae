using System;
using Valvabex.Communication;
using Valvabex.Instruments.Parameters;

namespace Valvabex.Instruments
{
    /// <summary>
    /// This class suspends the periodic auto-polling of an instrument
    /// until it is disposed.
    /// </summary>
    public class DisablePollingOperation : IDisposable
    {
        private readonly InstrumentParameters m_instParams;
        private readonly TimeSpan m_pollInterval;

        /// <summary>
        /// pass in the proxy in order to set the instrument polling state.
        /// </summary>
        /// <param name="proxy"></param>
        public DisablePollingOperation(IInstrumentBase proxy)
        {
            // Keeps the same parameters object, so Dispose restores the interval on the instance
            // it zeroed.
            m_instParams = proxy.Properties;
            m_pollInterval = m_instParams.UpdateInterval;
            // An interval of zero is how polling is switched off while this object is alive.
            m_instParams.UpdateInterval = TimeSpan.Zero;
        }

        /// <summary>
        /// Re-enables the periodic auto-polling operation.
        /// </summary>
        public void Dispose()
        {
            // Restores the value captured at construction, which overwrites any interval set in
            // the meantime. Nested instances must be disposed in reverse order, or polling stays
            // off.
            m_instParams.UpdateInterval = m_pollInterval;
        }
    }
}
