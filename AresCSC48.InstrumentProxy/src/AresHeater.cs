/*
 * Drives both heater ports with one setpoint derived from a Celsius temperature, and writes zero
 * to both to switch off; Sleep also switches them off.
 */
namespace Valvabex.Instruments.Ares
{
    using System;
    using Valvabex.Generics;

    public class AresHeater : IHeater
    {
        private IAresInternal m_InternalProxy;

        internal AresHeater(Valvabex.Instruments.Ares.IAresInternal InternalProxy)
        {
            m_InternalProxy = ((Validations.NotNull(InternalProxy, "InternalProxy")));

        }

        #region IHeater Members

        public void TurnOff()
        {
            m_InternalProxy.IO.SetPortData(m_InternalProxy.Properties["PortNumberHeater"].AsInt, 0);
            m_InternalProxy.IO.SetPortData(m_InternalProxy.Properties["PortNumberSecondHeater"].AsInt, 0);
        }

        public void TurnOn(double TempInCelsius)
        {
            // Accepts 15 to 60 °C inclusive; anything else throws before any port is written.
            if (TempInCelsius < 15 || TempInCelsius > 60)
            {
                throw new ArgumentOutOfRangeException("TempInCelsius");
            }
            // Convert.ToInt32 rounds to nearest, ties to even. Example: 37 C is 98.6 F; with
            // coefficient 10 and divider 2 that gives 98.6 * 10 * 2 = 1972 for both ports.
            int volts = Convert.ToInt32(ConvertTempIntoVoltage(TempInCelsius));

            m_InternalProxy.IO.SetPortData(m_InternalProxy.Properties["PortNumberHeater"].AsInt, volts);
            m_InternalProxy.IO.SetPortData(m_InternalProxy.Properties["PortNumberSecondHeater"].AsInt, volts);
        }

        #endregion



        #region IComponent Members

        // (temp * 9/5 +32) * coeff * divider

        private double ConvertTempIntoVoltage(double TempInCelsius)
        {
            // Uses the same TempSensorCoefficient that AresDiagnostics divides by when reading
            // these ports back, times the extra DAC divider.
            return ((TempInCelsius * 9d / 5d + 32d) * m_InternalProxy.Properties["TempSensorCoefficient"].AsInt) * m_InternalProxy.Properties["TempDACDivider"].AsInt;
        }

        public void Initialize()
        {
            
            
        }

        public void Sleep(params object[] Parameters)
        {
            this.TurnOff();
        }

        public void Shutdown()
        {

        }

        public ComponentErrorHandling ErrorHandling
        {
            get;
            set;
        }

        #endregion
    }
}
