/*
 * Drives the heater through integer port numbers read from the instrument properties. TurnOn
 * checks the Celsius setpoint, turns it into a control value, writes that value to the heater
 * port, then reads a loopback port and throws if the echoed value is too low. TurnOff and Sleep
 * write 0 to the same port.
 */
using Valvabex.Generics;
using Valvabex.Instruments;
using System;

namespace Valvabex.Instruments.Ares
{
    public class AresHeater : IHeater
    {
        private IAresInternal m_InternalProxy;

        internal AresHeater(IAresInternal InternalProxy)
        {
            m_InternalProxy = Validations.NotNull(InternalProxy, "InternalProxy");
        }

        public void TurnOff()
        {
            m_InternalProxy.IO.SetPortData(m_InternalProxy.Properties["PortNumberHeater"].AsInt, 0);
        }
        public void TurnOn(double TempInCelsius)
        {
            // Setpoints below 15 or above 60 degrees throw before anything is written to the port.
            if ( (TempInCelsius < 15) || (TempInCelsius > 60))
            {
                throw new ArgumentOutOfRangeException("TempInCelsius");
            }
            // Convert.ToInt32 rounds to the nearest integer, and exact halves go to the even
            // value.
            int controlVoltage = Convert.ToInt32(ConvertTempIntoVoltage(TempInCelsius));
            m_InternalProxy.IO.SetPortData(m_InternalProxy.Properties["PortNumberHeater"].AsInt, controlVoltage);

            VerifyHeaterControlVoltageLoopback(controlVoltage);
        }

        private void VerifyHeaterControlVoltageLoopback(int voltage)
        {
            int loopbackValue = m_InternalProxy.IO.GetPortData(m_InternalProxy.Properties["PortNumberHeaterVoltageLoopback"].AsInt);
            m_InternalProxy.Logger.DebugFormat("Heater control voltage loopback: {0}", loopbackValue);
           
            // A loopback of 0 passes. Any other value must reach twice the written value, capped
            // at 2000. For 500 the floor is 1000, and for 1500 it is 2000.
            if ( (loopbackValue != 0) && (loopbackValue < Math.Min(voltage*2, 2000)) )
            {
                throw new Exception(FirmwareErrorMessages.HeaterControlVoltageLoopback);
            }
        }

        private double ConvertTempIntoVoltage(double TempInCelsius)
        {
            // Celsius is turned into Fahrenheit first, so 25 gives 77, which is then multiplied by
            // the two integer property factors.
            return (TempInCelsius * 9.0 / 5.0 + 32.0) * m_InternalProxy.Properties["TempSensorCoefficient"].AsInt * m_InternalProxy.Properties["TempDACDivider"].AsInt;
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
    }
}
