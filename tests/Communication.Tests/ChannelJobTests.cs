using System;
using System.Collections.Generic;
using System.Diagnostics;
using Valvabex.Communication;
using Valvabex.Communication.Structures;
using Xunit;

namespace Communication.Tests
{
    /// <summary>
    /// The channel jobs, run against the simulator port "PortSim".
    /// </summary>
    [Collection("PortSim")]
    public class ChannelJobTests
    {
        [Fact]
        public void ConnectSendQueryPollAbortPingDisconnect()
        {
            Channel channel = ChannelFactory.Connect("PortSim");
            try
            {
                Assert.Equal(ChannelStatus.Connected, channel.Status);

                // Command: read the firmware identity; the reply record lands in its queue.
                channel.SendAndWaitForCompletion(new GetNonVolatileStorage());
                var fw = channel.ResultQueue.GetAndLockQueueByType(ResultBufferParserType.FWParameters);
                var parsed = (ResultBufferFWParametersParser)fw.Dequeue();
                fw.Unlock();
                Assert.Equal("Simulator", parsed.FWid);

                // Query: the operation status of the idle controller.
                Request query = new RequestQuery<Operation>(new MessageQuery<Operation>(new Operation()));
                var status = new ResponseOperation(channel.Send(ref query));
                Assert.True(status.IsComplete);

                // Long command: two acquisitions of 300 ms each, polled through RES until "|D0".
                var watch = Stopwatch.StartNew();
                List<string> results = channel.SendCommand("aC4A7B300F1aC4A8B300F1");
                Assert.True(watch.ElapsedMilliseconds >= 300);
                Assert.Contains(results, r => r.StartsWith("aC4A7/4/"));
                Assert.Contains(results, r => r == "|D0");
                var reads = channel.ResultQueue.GetAndLockQueueByType(ResultBufferParserType.DataAcquisitionResult);
                var ids = new List<int>();
                ResultBufferDataAcquisitionResultParser read;
                while ((read = reads.Dequeue() as ResultBufferDataAcquisitionResultParser) != null)
                    ids.Add(read.Parsed.ID);
                reads.Unlock();
                Assert.Equal(new[] { 7, 8 }, ids);

                // Abort a 5 s delay: the wait ends long before the delay would.
                watch.Restart();
                var abort = new System.Threading.Thread(() => { System.Threading.Thread.Sleep(300); channel.Abort(); });
                abort.Start();
                channel.SendCommand(new DelayCommand { DelayInMS = 5000 });
                Assert.True(watch.ElapsedMilliseconds < 4000);

                // Keep-alive: an idle channel pings by itself after a second without traffic.
                DateTime before = channel.Responses.LastActivity;
                System.Threading.Thread.Sleep(1600);
                Assert.True(channel.Responses.Last().IsSession);
                Assert.True(channel.Responses.LastActivity > before);
            }
            finally
            {
                ChannelFactory.Disconnect(channel);
            }
            Assert.Equal(ChannelStatus.Disconnected, channel.Status);
        }
    }
}
