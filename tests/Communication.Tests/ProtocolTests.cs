/*
 * Exercises the text protocol end to end. Channels connect to a port simulator through
 * ChannelFactory. Requests go out under a four-digit transaction ID, and replies are parsed into
 * statuses. Over TCP, lines carry a checksum when software error detection is on. Command strings
 * are split into typed commands, and result strings are filed into per-type queues that must be
 * locked while read and unlocked afterwards. Tests that register a simulator or open the TCP
 * listener undo it in finally blocks, since the collection shares the factory and the port number.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Valvabex.Communication;
using Valvabex.Communication.Structures;
using Valvabex.Generics.Exceptions;
using Xunit;

namespace Communication.Tests
{
    [Collection("PortSim")]
    public class ProtocolTests
    {
        class FaultySim : PortSim
        {
            public override string Name { get { return "FaultySim"; } }
        }

        [Fact]
        public void TransactionIdWrapsAndStatusCodesMap()
        {
            Channel channel = ChannelFactory.Connect("PortSim", ConnectionAttributes.DisableSessionIdleMonitoring);
            try
            {
                // The ID after 9899 wraps to 0 in the 9900 range, and the reply echoes it.
                channel.TransactionID = 9899;
                // Send takes the request by ref, so afterwards query holds the ID the channel gave
                // it: after 9899 comes 0, and the formatted text starts with 0000.
                Request query = new RequestIOException();
                Response reply = channel.Send(ref query);
                Assert.Equal(0u, query.TransactionID);
                Assert.StartsWith("0000?EXCP code s", query.Format());
                Assert.Equal(0u, reply.TransactionID);

                // The status is read from the text after the four-digit ID: -1 is Aborted, 1
                // InProgress, 2 Rejected, and a space followed by a result is Complete, with a
                // leading colon allowed.
                Assert.Equal(ResponseStatus.Aborted, new Response(channel, "0042-1").Status);
                Assert.Equal(ResponseStatus.InProgress, new Response(channel, "00421").Status);
                Assert.Equal(ResponseStatus.Rejected, new Response(channel, "00422").Status);
                Assert.Equal(ResponseStatus.Complete, new Response(channel, ":0042 r=|D0;").Status);
                // A $ after the ID marks a session message; ITIME is a session timeout, while
                // IINIT under ID 9950 reads as Aborted.
                var session = new Response(channel, "0042$ITIME");
                Assert.True(session.IsSession && session.IsSessionTimeout);
                Assert.Equal(ResponseStatus.Aborted, new Response(channel, "9950$IINIT").Status);
            }
            finally
            {
                ChannelFactory.Disconnect(channel);
            }
        }

        [Fact]
        public void ChecksumFramesWhenSoftwareErrorDetectionIsOn()
        {
            // The checksum of the good body is appended to both reply lines, so only the body
            // decides which line matches it.
            string crc = new Checksum(Encoding.ASCII).Calculate("0001 r=|D0;");
            var listener = new TcpListener(IPAddress.Loopback, PortTcp.PortNumber);
            listener.Start();
            try
            {
                var server = Task.Run(() =>
                {
                    using (TcpClient client = listener.AcceptTcpClient())
                    using (var stream = client.GetStream())
                    {
                        string request = new StreamReader(stream).ReadLine();
                        var writer = new StreamWriter(stream) { AutoFlush = true };
                        writer.Write("0001 r=|D1;" + crc + "\r\n");   // corrupted: dropped
                        writer.Write("0001 r=|D0;" + crc + "\r\n");
                        Thread.Sleep(500);
                        return request;
                    }
                });

                IPort tcp = PortFactory.GetByName("TCP");
                // With software error detection on, outgoing text gets its checksum appended and
                // an incoming line whose checksum does not match its body is dropped, as the
                // request text and the packet count show.
                tcp.SoftwareErrorDetection = true;
                int packets = 0;
                Packet received = null;
                var got = new ManualResetEvent(false);
                tcp.OnPacketReceived += (sender, packet) => { packets++; received = packet; got.Set(); };
                try
                {
                    tcp.Write("0001?RES r");

                    Assert.True(server.Wait(TimeSpan.FromSeconds(5)));
                    Assert.Equal(":0001?RES r" + new Checksum(Encoding.ASCII).Calculate("0001?RES r"), server.Result);
                    Assert.True(got.WaitOne(TimeSpan.FromSeconds(5)));
                    // The pause gives any further packet time to be raised, so a count of 1 shows
                    // the corrupted line was never passed on.
                    Thread.Sleep(200);
                    Assert.Equal(1, packets);
                    Assert.Equal("0001 r=|D0;", received.Buffer);
                }
                finally
                {
                    tcp.SoftwareErrorDetection = false;
                    Task.Run(() => tcp.Close()).Wait(TimeSpan.FromSeconds(5));
                }
            }
            finally
            {
                listener.Stop();
            }
        }

        [Fact]
        public void CommandFactoryParsesSequences()
        {
            var commands = new Commands();
            // The string splits into five commands: segment mB3 with B100 and C200, launch mC8,
            // acquisition aC4A7 with delay B300, delay |B50, and cB2E1, which keeps its own text.
            Assert.True(commands.TryParse("mB3B100C200mC8aC4A7B300|B50cB2E1"));
            Assert.IsType<MotionSegmentCommand>(commands[0]);
            Assert.Equal(200, ((MotionSegmentCommand)commands[0]).Param["C"]);
            Assert.IsType<MotionLaunchCommand>(commands[1]);
            Assert.Equal(300, ((AcqBaseCommand)commands[2]).DelayInMs);
            Assert.Equal(50, ((DelayCommand)commands[3]).DelayInMS);
            Assert.Equal("cB2E1", commands[4].ToString());

            // Parse rejects an unknown command prefix and a negative parameter with
            // ArgumentException.
            Assert.Throws<ArgumentException>(() => CommandFactory.Parse("xA", "xA1"));
            Assert.Throws<ArgumentException>(() => CommandFactory.Parse("aA", "aA-1"));
        }

        [Fact]
        public void ResultBufferFilesRecordsByParser()
        {
            var buffer = new ResultBuffer();
            // Records are separated by semicolons and each goes to the queue of its parser type:
            // the acquisition read carries ID 7 and 1.5E3 (1500), the |D record gives a timestamp
            // notification of 1500, and the sA record fills the firmware parameter queue.
            Assert.True(buffer.TryParse("aC4A7/4/1.5E3;mA3/H1200;|D2A7/1500;sA0/Sim/1.0/FPGA/2.0;"));

            // Each queue is handed out locked; Unlock must follow the read, or the next request
            // for that queue ends in a TimeoutException, as shown below.
            var reads = buffer.GetAndLockQueueByType(ResultBufferParserType.DataAcquisitionResult);
            var read = ((ResultBufferDataAcquisitionResultParser)reads.Dequeue()).Parsed;
            reads.Unlock();
            Assert.Equal(7, read.ID);
            Assert.Equal(1500.0, read.Reading.ResultValue);

            var notes = buffer.GetAndLockQueueByType(ResultBufferParserType.Protocol);
            var note = ((ResultBufferControlNotificationParser)notes.Dequeue()).Parsed;
            notes.Unlock();
            Assert.Equal(ControlNotification.Timestamp, note.Notification);
            Assert.Equal(1500u, note.TimeStamp);

            var fw = buffer.GetAndLockQueueByType(ResultBufferParserType.FWParameters);
            Assert.Equal(1, fw.Count);
            // A locked queue cannot be taken again until it is unlocked.
            Assert.Throws<TimeoutException>(() => buffer.GetAndLockQueueByType(ResultBufferParserType.FWParameters));
            fw.Unlock();

            // An unknown record prefix throws instead of returning false.
            Assert.Throws<ArgumentException>(() => buffer.TryParse("zz9/1;"));
        }

        [Fact]
        public void EncoderDriftAfterAStallIsNoStall()
        {
            var buffer = new ResultBuffer();
            // Events come out of the queue in the order they were parsed: the first is a stall,
            // and the one after it is drift without also counting as a stall.
            Assert.True(buffer.TryParse("mH3A1B0/5;mH4A2C0/6;"));
            var events = buffer.GetAndLockQueueByType(ResultBufferParserType.EncoderStallDriftInfo);
            var stall = (ResultBufferEncoderEventsParser)events.Dequeue();
            Assert.True(stall.IsStall);
            var drift = (ResultBufferEncoderEventsParser)events.Dequeue();
            events.Unlock();
            Assert.True(drift.IsDrift);
            Assert.False(drift.IsStall);
        }

        [Fact]
        public void FirmwareErrorBecomesItsException()
        {
            var sim = new FaultySim();
            PortFactory.Register(sim);
            Channel channel = ChannelFactory.Connect(sim.Name, ConnectionAttributes.DisableSessionIdleMonitoring);
            try
            {
                // The simulator answers the next request with firmware error 103, which the
                // channel raises as an OverflowException whose message joins the error text with
                // the code and string.
                sim.SetNextException(new Valvabex.Communication.Structures.IOException { code = 103, s = "queue" });
                var error = Assert.Throws<OverflowException>(() => channel.SendCommand(new DelayCommand { DelayInMS = 1 }));
                Assert.Equal("Result queue overflow (103: queue)", error.Message);

                // The error was cleared on the controller, so the channel goes on working.
                channel.SendCommand(new DelayCommand { DelayInMS = 1 });
            }
            finally
            {
                ChannelFactory.Disconnect(channel);
                PortFactory.Unregister(sim);
            }
        }
    }
}
