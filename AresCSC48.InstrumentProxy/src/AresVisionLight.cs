/*
 * Switches the vision lamp by setting or clearing its bit in the shared Gpp1BitControl shadow
 * value, then writing that whole value to the port named by the PortNumberVisionLight property.
 * Because the full shadow is written, other bits held in Gpp1BitControl are sent unchanged.
 * IsTurnedOn reads the shadow value rather than the port, and Sleep simply turns the lamp off.
 */
using System;
using Valvabex.Generics;
using Valvabex.Instruments;

namespace Valvabex.Instruments.Ares
{
    /// <summary>
    /// Represents Ares vision lamp
    /// </summary>
    public class AresVisionLight : Valvabex.Instruments.ILamp
    {
        public TimeSpan UtilizationTime { get { throw new NotSupportedException(); } }

        public uint UtilizationCount { get { throw new NotSupportedException(); } }


        private readonly IAresInternal m_InternalProxy;

        internal AresVisionLight(IAresInternal InternalProxy)
        {
            m_InternalProxy = Validations.NotNull(InternalProxy, "InternalProxy");
        }

        public void TurnOff()
        {
            // Only the vision light bit is cleared, and the rest of the shared control value is
            // kept for the port write.
            AresInstrumentProxyGlobal.Gpp1BitControl &= ~AresInstrumentProxyConstants.VisionLightBitMask;
            this.m_InternalProxy.IO.SetPortData(m_InternalProxy.Properties["PortNumberVisionLight"].AsInt, AresInstrumentProxyGlobal.Gpp1BitControl);

        }

        public void TurnOn()
        {
            AresInstrumentProxyGlobal.Gpp1BitControl |= AresInstrumentProxyConstants.VisionLightBitMask;
            this.m_InternalProxy.IO.SetPortData(m_InternalProxy.Properties["PortNumberVisionLight"].AsInt, AresInstrumentProxyGlobal.Gpp1BitControl);

        }

        public void Initialize()
        {
            return;
        }

        public void Sleep(params Object[] Parameters)
        {
            this.TurnOff();
        }

        public void Shutdown()
        {
            return;
        }

        public Valvabex.Instruments.ComponentErrorHandling ErrorHandling
        {
            get;
            set;
        }

        public bool IsTurnedOn
        {
            // The on state is taken from the last value stored in the shadow value, not read back
            // from the hardware.
            get { return Convert.ToBoolean(AresInstrumentProxyGlobal.Gpp1BitControl & AresInstrumentProxyConstants.VisionLightBitMask); }
        }
    }
}
