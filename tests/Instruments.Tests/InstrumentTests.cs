/*
 * Builds instrument proxies over the simulator channel and checks that the controllers, the NVS
 * store and the peripherals answer. It also runs protocols against the null product, where the
 * profiler counts operations and estimates time. Each simulator test creates a profiler and a
 * script, builds the proxy through the platform product, and closes the script in finally. The
 * proxy shares the script's channel, so every controller call goes to the same simulator. One test
 * registers its own simulator port so that it can inject a failure, and unregisters it at the end.
 */
using System;
using Valvabex.Communication;
using Valvabex.Communication.Structures;
using Valvabex.Generics;
using Valvabex.Generics.Business;
using Valvabex.Instruments;
using Valvabex.Instruments.Platform;
using Valvabex.Instruments.Profilers;
using Valvabex.Products;
using Valvabex.Protocols;
using Xunit;

namespace Instruments.Tests
{
    [Collection("Instruments")]
    public class InstrumentTests
    {
        /// <summary>The platform product's proxy, created by the factory from the product's assemblies.</summary>
        static InstrumentProxy PlatformProxy(Valvabex.Scripting.IScript Script, IProfiler Profiler)
        {
            IProduct product = ProductFactory.GetPlatformProduct("PortSim");
            // The proxy is created with the script's context and runtime, so it uses that script's
            // channel.
            return (InstrumentProxy)InstrumentProxyFactory.Create(Script.Context, Script.Context.Runtime, Profiler, product);
        }

        [Fact]
        public void FactoryCreatesTheExportedProxyOfAProduct()
        {
            var profiler = Run.Profiler();
            var script = Run.Script("pass", profiler);
            try
            {
                InstrumentProxy proxy = PlatformProxy(script, profiler);
                Assert.IsType<InstrumentProxyGeneric>(proxy);
                Assert.Same(script.Context.CommunicationChannel, proxy.Context.CommunicationChannel);
                Assert.NotNull(proxy.Motion);
            }
            finally { Run.Close(script); }
        }

        [Fact]
        public void ControllersAreAnsweredByTheSimulator()
        {
            var profiler = Run.Profiler();
            var script = Run.Script("pass", profiler);
            try
            {
                InstrumentProxy proxy = PlatformProxy(script, profiler);

                proxy.Motion.MoveTo(2, 1500);
                Assert.Equal(2, proxy.Motion.GetAxisInfo(2)["ID"].AsInt);

                proxy.IO.SetPortData(3, 5);
                Assert.Equal(5, proxy.IO.GetPortData(3));

                var id = new NonVolatileStorageID(Section.InstrumentVariables, (int)InstrumentVariable.SerialNumber);
                // The value is stored Base64 encoded and read back still encoded: "ABC123" comes
                // back as "QUJDMTIz".
                proxy.NVS.SetData(new SetNonVolatileStorageData(id, Base64.Encode("ABC123")));
                Assert.Equal("QUJDMTIz", proxy.NVS.GetData(id));
                // Writing the SettingNVSDefaults section with no data is expected to restore the
                // serial number to the simulator's default instead of ABC123.
                proxy.NVS.SetData(new SetNonVolatileStorageData(new NonVolatileStorageID { Section = Section.SettingNVSDefaults }, null));
                Assert.Equal("U2ltdWxhdG9yU04_", proxy.NVS.GetData(id));

                proxy.SID.Enumerate();
                Assert.Equal(20000, proxy.SID.DescOf("ROM143").Size);

                // The pump is looked up by a peripheral ID built from its type.
                var pump = (TecanPump)proxy.Peripheral[new PeripheralID(typeof(TecanPump))];
                Assert.True(pump.GetCurrentLocation(1) >= 0);
            }
            finally { Run.Close(script); }
        }

        [Fact]
        public void RefreshWithNoPayloadInNVSKeepsTheCallersProduct()
        {
            var profiler = Run.Profiler();
            var script = Run.Script("pass", profiler);
            try
            {
                InstrumentProxy proxy = PlatformProxy(script, profiler);
                IProduct product = ProductFactory.GetPlatformProduct("PortSim"), refreshed = product;

                // The simulator starts with no payload stored (page count 0).
                Assert.Equal(ProductDeviation.Invalid, proxy.NVS.Payload.Refresh(ref refreshed));
                // An Invalid result leaves the reference argument untouched, so the caller still
                // holds its own instance.
                Assert.Same(product, refreshed);
            }
            finally { Run.Close(script); }
        }

        /// <summary>
        /// A port with its own name registers separately from the built-in simulator, and the test
        /// holds this exact instance to inject a failure.
        /// </summary>
        class PageFaultSim : PortSim
        {
            public override string Name { get { return "PageFaultSim"; } }
        }

        /// <summary>Makes the simulator fail the third NVS write, Set's first page after signature and page count.</summary>
        class FailFirstPageWrite : EventSub
        {
            readonly PortSim m_Sim;
            int m_Writes;
            public FailFirstPageWrite(PortSim Sim) { m_Sim = Sim; HandlerExecution = Valvabex.Metadata.ExecutionType.SyncHandler; }
            protected override void EventHandler(object Sender, EventType Type, Event Payload)
            {
                // Counts Debug messages for NVS writes; because ++m_Writes only equals 3 once,
                // only the third write fails and every later write goes through.
                if (((TimeStampedMessage)Payload.Content).Message.StartsWith("SetNonVolatileStorageData():") && ++m_Writes == 3)
                    m_Sim.SetNextException(new Valvabex.Communication.Structures.IOException { code = 103, s = "page" });
            }
        }

        [Fact]
        public void SetAfterAFailedPageWriteWritesThePayloadAgain()
        {
            var sim = new PageFaultSim();
            PortFactory.Register(sim);
            var profiler = Run.Profiler();
            var script = Run.Script("pass", profiler, Channel: ChannelFactory.Connect(sim.Name));
            try
            {
                InstrumentProxy proxy = PlatformProxy(script, profiler);
                proxy.Protocol = Run.Protocol("Service", "pass");
                ((Protocol)proxy.Protocol).Attributes = ProtocolAttributes.Service;
                IProduct product = ProductFactory.GetPlatformProduct("PortSim");
                // The subscription is made before the first Set, so that Set's own writes are
                // counted from the first.
                script.Context.Events.Subscribe(EventType.Debug, new FailFirstPageWrite(sim));
                // The injected failure makes this Set throw partway through the payload.
                Assert.ThrowsAny<Exception>(() => proxy.NVS.Payload.Set(product));

                // The same product again is written in full, not skipped as already stored.
                proxy.NVS.Payload.Set(product);
                // The payload read back holds the product that was written.
                Assert.Equal(product.ID, proxy.NVS.Payload.Get<Product>().ID);
            }
            finally { Run.Close(script); PortFactory.Unregister(sim); }
        }

        [Fact]
        public void ProfilerDryRunCountsOperationsWithoutAnInstrument()
        {
            // The null product names no proxy assembly, so the engine installs the profiler proxy.
            var profiler = Run.Profiler(Exclusive: true);
            // A three-line protocol run against the null product, with no instrument connected.
            var engine = new ProtocolEngine(Run.Protocol("DryRun",
                "NullProduct.Motion.MoveTo(1, 100)\nNullProduct.Motion.MoveHome(1)\nNullProduct.Pause(10)"),
                ProductFactory.GetNullProduct(), profiler);

            Assert.IsType<InstrumentProxyProfiler>(engine.Instrument);
            engine.Execute();

            // MoveTo and MoveHome count as two Motion operations, and Pause counts as one Wait.
            Assert.Equal(2, profiler[ProfilerOperationType.Motion]);
            Assert.Equal(1, profiler[ProfilerOperationType.Wait]);
        }

        [Fact]
        public void ProfilerDryRunEstimatesTheTimeOfAShake()
        {
            // 100 cycles over a 500-step stroke at speed 50000: 25000 * 1000 * 100 / 50000 = 50000 ms,
            // plus a few seconds for the run's other steps.
            var profiler = Run.Profiler(Exclusive: true);
            // The script imports the shake parameter types through clr, then asks for 100 cycles
            // at speed 50000 on one axis with the values 0 and 500.
            var engine = new ProtocolEngine(Run.Protocol("Shake",
                "import clr\nclr.AddReference('Valvabex.Instruments')\n" +
                "from Valvabex.Instruments.Parameters import Shake, ShakedAxis, ShakeParameters\n" +
                "from System.Collections.Generic import List\n" +
                "axes = List[ShakedAxis]()\naxes.Add(ShakedAxis(1, 0, 500))\n" +
                "NullProduct.Motion.Shake(ShakeParameters(Shake(100, 50000), axes))"),
                ProductFactory.GetNullProduct(), profiler);

            engine.Execute();

            // After Execute, the estimate is read from the protocol's baseline running time; the
            // range allows up to ten seconds beyond the shake's own 50 s.
            TimeSpan estimate = engine.Protocol.MetaData.Execution.Metrics.Baseline.RunningTime;
            Assert.InRange(estimate, TimeSpan.FromSeconds(50), TimeSpan.FromSeconds(60));
        }
    }
}
