using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;
using Valvabex.Communication;
using Xunit;

namespace Communication.Tests
{
    [Collection("PortSim")]
    public class PortJobTests
    {
        class BenchPort : PortLoopback
        {
            public BenchPort() { Name = "Bench"; }
        }

        [Fact]
        public void FactoryRegistersRefreshesAndLooksUpPorts()
        {
            // Built-in virtual ports come back as a new, opened instance on each lookup.
            IPort first = PortFactory.GetByName("NULL");
            Assert.NotSame(first, PortFactory.GetByName("NULL"));
            Assert.True(first.Status.HasFlag(PortStatus.Opened));

            // A registered port is handed out as it is until it is unregistered.
            var bench = new BenchPort();
            PortFactory.Register(bench);
            Assert.Same(bench, PortFactory.GetByName(" Bench "));
            PortFactory.Unregister(bench);

            // An unknown name is refreshed as a USB HID device path, which cannot be opened here.
            Assert.ThrowsAny<Exception>(() => PortFactory.GetByName("Bench"));
        }

        [Fact]
        public void TcpPortTalksToListener()
        {
            var listener = new TcpListener(IPAddress.Loopback, PortTcp.PortNumber);
            listener.Start();
            try
            {
                var server = Task.Run(() =>
                {
                    using (TcpClient client = listener.AcceptTcpClient())
                    using (var stream = client.GetStream())
                    {
                        var reader = new StreamReader(stream);
                        string request = reader.ReadLine();
                        var writer = new StreamWriter(stream) { AutoFlush = true };
                        writer.Write("0001 r=|D0;\r\n");
                        Thread.Sleep(500);
                        return request;
                    }
                });

                IPort tcp = PortFactory.GetByName("TCP");
                Packet received = null;
                var got = new ManualResetEvent(false);
                tcp.OnPacketReceived += (sender, packet) => { received = packet; got.Set(); };

                tcp.Write("0001?RES r");

                Assert.True(server.Wait(TimeSpan.FromSeconds(5)));
                Assert.Equal(":0001?RES r", server.Result);
                Assert.True(got.WaitOne(TimeSpan.FromSeconds(5)));
                Assert.Equal("0001 r=|D0;", received.Buffer);

                Assert.True(Task.Run(() => tcp.Close()).Wait(TimeSpan.FromSeconds(5)), "close hangs");
            }
            finally
            {
                listener.Stop();
            }
        }

        [Fact]
        public void SerialReadFailureInTheDataReceivedHandlerFaultsThePortWithoutThrowing()
        {
            // The handler runs on the serial event thread (Mono's SerialPort never raises it, so it
            // is called here). On a port that is not open its read fails, as a partial line does
            // at the read timeout.
            var serial = new PortSerial(new PortSerialParameters("ttyS99"));
            var handler = typeof(PortSerial).GetMethod("OnDataReceived", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance);

            handler.Invoke(serial, new object[] { null, null });

            Assert.True(serial.Status.HasFlag(PortStatus.Faulted));
        }
    }
}
