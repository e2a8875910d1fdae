/*
 * Switches the UV lamp through a port number held in the instrument properties, writing 2 to turn
 * it on and 0 to turn it off. Whether the lamp is on is judged from the port's read-back value,
 * not from the last value written.
 */
using Valvabex.Generics;
using Valvabex.Instruments;

namespace Valvabex.Instruments.Ares
{
    public class AresUVLamp : ILamp
    {
        private readonly IAresInternal m_InternalProxy;

        internal AresUVLamp(IAresInternal InternalProxy)
        {
            m_InternalProxy = Validations.NotNull(InternalProxy, "InternalProxy");
        }

        public void TurnOff()
        {
            m_InternalProxy.IO.SetPortData(m_InternalProxy.Properties["PortNumberUV"].AsInt, 0);
        }

        public void TurnOn()
        {
            // The value 2 is written both times, so a second TurnOn writes the same data again.
            m_InternalProxy.IO.SetPortData(m_InternalProxy.Properties["PortNumberUV"].AsInt, 2);
        }

        public void Initialize()
        {
        }

        public void Sleep(params object[] Parameters)
        {
            TurnOff();
            return;
        }

        public void Shutdown()
        {
        }

        public ComponentErrorHandling ErrorHandling { get; set; }

        public int MinVoltageInMv
        {
            get { return m_InternalProxy.Properties["UVLampMinMv"].AsInt; }
        }

        public int MaxVoltageInMv
        {
            get { return m_InternalProxy.Properties["UVLampMaxMv"].AsInt; }
        }

        public int VoltageInMv
        {
            get { return m_InternalProxy.IO.GetPortData(m_InternalProxy.Properties["PortNumberUV"].AsInt); }
        }

        public bool IsTurnedOn
        {
            get
            {
                int currentVoltage = VoltageInMv;
                // The range is inclusive. With limits of 100 and 500, a read-back of exactly 100
                // or 500 counts as on.
                return currentVoltage >= MinVoltageInMv && currentVoltage <= MaxVoltageInMv;
            }
        }
    }
}
