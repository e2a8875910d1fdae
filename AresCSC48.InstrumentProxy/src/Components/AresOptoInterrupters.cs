/*
 * Reads two I/O ports through the host proxy, the axes opto interrupters on port 3 and the door
 * sensor on port 4. Each integer reading is turned into a bool array for callers and logged at
 * debug level.
 */
using System.Linq;
using Valvabex.Generics;
using Valvabex.Generics.Extensions;

namespace Valvabex.Instruments.Ares.Components
{
    public class AresOptoInterrupters : IAresOptoInterrupters
    {
        private IAres m_proxy;

        private log4net.ILog m_Logger = Valvabex.Generics.Log.Initialize();

        public AresOptoInterrupters(IAres HostProxy)
        {
            m_proxy = HostProxy;
        }

        /// <summary>
        /// The value is formatted as hexadecimal text, then expanded to 16 binary digits and turned
        /// into a bool array.
        /// </summary>
        private bool[] To16BitArray(int data)
        {
            string OIBitmask = System.Convert.ToString(data, 16);

            return Strings.HexToBinary(OIBitmask, true, 16).BinaryToBitmask().ToArray();
        }

        public bool[] AxesOI
        {
            get
            {
                bool[] axesOI = To16BitArray(m_proxy.IO.GetPortData(AresInstrumentProxyConstants.PortNumberAxesOptoInterrupter));

                m_Logger.DebugFormat("Axes OptoInterrupter read as '{0}'", axesOI.ToBitString());

                return axesOI;
            }
        }

        public bool[] GetDoorState()
        {
            bool[] doorState = To16BitArray(m_proxy.IO.GetPortData(AresInstrumentProxyConstants.PortNumberDoorSensor));

            m_Logger.DebugFormat("Door sensor read as '{0}'", doorState.ToBitString());

            return doorState;
        }
    }
}
