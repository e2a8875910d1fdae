/*
 * Runs IronPython protocols through ProtocolEngine on the "PortSim" platform product. The first
 * case checks that the data, readings and messages the script reports reach the engine's Result.
 * The second runs two protocols that name each other as dependencies and expects both in the
 * dependency list. The third pauses, continues and aborts an asynchronous run and expects
 * OperationCanceledException recorded in its metadata.
 */
using System;
using System.Linq;
using System.Threading;
using Valvabex.Generics;
using Valvabex.Generics.Business;
using Valvabex.Generics.Business.DataAcquisition;
using Valvabex.Metadata;
using Valvabex.Products;
using Valvabex.Protocols;
using Xunit;

namespace Instruments.Tests
{
    /// <summary>
    /// Tests in the same xUnit collection do not run in parallel with each other.
    /// </summary>
    [Collection("Instruments")]
    public class ProtocolEngineTests
    {
        /// <summary>
        /// The script reads the type of channel 1 from the product's acquisition object and reports
        /// it as a data parameter. It then reports one reading tagged A1 and sends the message
        /// "acquired".
        /// </summary>
        const string Acquire =
            "import clr\n" +
            "clr.AddReference('Valvabex.Generics.Business')\n" +
            "from Valvabex.Generics.Business.DataAcquisition import DataReadingResult\n" +
            "acq = PlatformProduct.Acquisition\n" +
            "acq.ReportDataParameter('ChannelType', acq.GetChannelType(1))\n" +
            "reading = DataReadingResult()\n" +
            "reading.Tag = 'A1'\n" +
            "acq.ReportDataReading(reading)\n" +
            "Runtime.Events.Message('acquired')\n";

        [Fact]
        public void ExecuteOnThePortSimProductFillsTheResult()
        {
            var engine = new ProtocolEngine(Run.Protocol("Acquire", Acquire), ProductFactory.GetPlatformProduct("PortSim"), Run.Profiler());
            engine.Execute();

            var result = engine.Result;
            Assert.Empty(engine.Exceptions);
            Assert.Equal("A1", result.DataReadingResults.Single().Tag);
            // The reported channel type must equal DataChannelMapping's value for channel 1,
            // compared as an int.
            Assert.Equal((int)DataChannelMapping.GetChannelType(1), result.DataParameters["ChannelType"].AsInt);
            TimeSpan took = result.Metadata.Execution.ActualTime;
            // The execution time must be a real span, neither zero nor the maximum, and its value
            // is printed if the assertion fails.
            Assert.True(took > TimeSpan.Zero && took < TimeSpan.MaxValue, took.ToString());
            Assert.Contains(result.Metadata.EventLog, e => e.Content is TimeStampedMessage && ((TimeStampedMessage)e.Content).Message == "acquired");
        }

        [Fact]
        public void ProtocolsThatDependOnEachOtherRun()
        {
            var first = Run.Protocol("First", "first = 1\n");
            var second = Run.Protocol("Second", "second = 2\n");
            // Each protocol lists the other, which makes a cycle; the run must still end without
            // exceptions and record both names.
            first.MetaData.Execution.DependencyParameters.AddAsParameter("Second", second);
            second.MetaData.Execution.DependencyParameters.AddAsParameter("First", first);

            var engine = new ProtocolEngine(first, ProductFactory.GetPlatformProduct("PortSim"), Run.Profiler());
            engine.Execute();

            Assert.Empty(engine.Exceptions);
            Assert.Equal(new[] { "First", "Second" }, engine.Script.DependencyList.Keys.OrderBy(k => k));
        }

        /// <summary>
        /// Polls Condition up to 200 times, 50 ms apart, which is about 10 seconds, and then
        /// returns one last check.
        /// </summary>
        static bool Within(Func<bool> Condition)
        {
            for (int i = 0; i < 200 && !Condition(); i++) Thread.Sleep(50);
            return Condition();
        }

        [Fact]
        public void RunningProtocolPausesContinuesAndAborts()
        {
            // Runtime.Control.Execute() is the script's pause point: it blocks while paused and
            // throws once the run is aborted.
            var protocol = Run.Protocol("Loop", "import time\nwhile True:\n    Runtime.Control.Execute()\n    time.sleep(0.01)\n");
            // Asynchronous execution lets Execute return while the endless loop runs, so the test
            // can drive pause and abort.
            protocol.MetaData.Execution.Type = ExecutionType.Asynchronious;
            var engine = new ProtocolEngine(protocol, ProductFactory.GetPlatformProduct("PortSim"), Run.Profiler());
            // The control object is taken before Execute so that its Status can be polled during
            // the run.
            var control = engine.Script.Context.Control;

            engine.Execute();
            // A pause requested before the script starts is reset by its pre-execution.
            Assert.True(engine.Events.WorkflowNotifications.WaitOne(WorkflowStatus.Start, TimeSpan.FromSeconds(10)));
            // Pausing only after Start has been seen keeps the request from being reset by the
            // pre-execution.
            engine.Pause();
            Assert.True(Within(() => control.Status == WorkflowStatus.Pause));
            engine.Continue();
            Assert.True(Within(() => control.Status == WorkflowStatus.InProgress));
            // No polling follows the abort; completion is awaited through the workflow
            // notification instead.
            engine.Abort();

            Assert.True(engine.Events.WorkflowNotifications.WaitOne(WorkflowStatus.Completed, TimeSpan.FromSeconds(10)));
            // The task's failure is stamped into the result before it reports completion.
            Assert.Equal(nameof(OperationCanceledException), engine.Result.Metadata.Execution.ThrownException.TypeName);
        }
    }
}
