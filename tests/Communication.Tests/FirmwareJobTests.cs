/*
 * Checks that a USB connection reaches a simulator registered in the port factory under the name
 * "USB", connects, and reports firmware and FPGA identity lines. The finally block always
 * disconnects and unregisters the simulator, so tests sharing the PortSim collection find the
 * factory as they left it.
 */
using Valvabex.Communication;
using Valvabex.Generics.FW;
using Xunit;

namespace Communication.Tests
{
    [Collection("PortSim")]
    public class FirmwareJobTests
    {
        /// <summary>
        /// The simulator standing in for the USB instrument.
        /// </summary>
        class UsbSim : PortSim
        {
            public override string Name { get { return "USB"; } }
        }

        [Fact]
        public void UsbConnectionReadsVersionInformation()
        {
            var sim = new UsbSim();
            PortFactory.Register(sim);
            var connection = new UsbConnection();
            try
            {
                connection.Connect();
                string versions = connection.ReadVersionInformation();
                Assert.Contains("R Firmware Id  = 'Simulator'", versions);
                Assert.Contains("R FPGA Id      = 'SimulatorFPGA'", versions);
                connection.SetRestartFirmwareOnDisconnect();
            }
            finally
            {
                connection.Disconnect();
                // Unregistering comes after the disconnect, so the connection never loses its port
                // while it is still open.
                PortFactory.Unregister(sim);
            }
        }
    }
}
