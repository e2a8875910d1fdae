/*
 * Checks script rules. A compile error carries its failing line in the exception's data. A
 * protocol that aborts itself ends with a single OperationCanceledException, the modified flag set
 * and a failure event. Protocol data and required parameters become script variables, and their
 * final values come back in ReturnedParameters.
 */
using System;
using System.Linq;
using Valvabex.Generics;
using Valvabex.Generics.Business;
using Valvabex.Generics.Exceptions;
using Valvabex.Generics.Extensions;
using Valvabex.Products;
using Valvabex.Protocols;
using Xunit;

namespace Instruments.Tests
{
    [Collection("Instruments")]
    public class ScriptRuleTests
    {
        [Fact]
        public void CompileErrorIsReportedWithItsLine()
        {
            // The second line of the source holds the syntax error.
            var script = Run.Script("x = 1\ny = = 2\nz = 3\n", Run.Profiler());
            try
            {
                var error = Assert.ThrowsAny<Exception>(() => script.Compile());
                // The rendered code starts with the (empty) imports line, so the script's second
                // line is line 3 of what the engine compiles.
                Assert.Equal("Line #3 : y = = 2", error.TryGetData<string>(ExceptionMetaDataType.Script));
            }
            finally { Run.Close(script); }
        }

        [Fact]
        public void AbortedRunEndsFailedAndModified()
        {
            // The script aborts itself, so the pause point on the next line throws before the last
            // line.
            var engine = new ProtocolEngine(Run.Protocol("SelfAbort", "Runtime.Control.Abort()\nRuntime.Control.Execute()\nreached = True\n"),
                ProductFactory.GetPlatformProduct("PortSim"), Run.Profiler());
            engine.Execute();

            Assert.IsType<OperationCanceledException>(Assert.Single(engine.Exceptions));
            // An aborted run still counts as modified.
            Assert.True(engine.HasBeenModified);
            Assert.Contains(engine.Result.Metadata.EventLog, e => e.Type == EventType.ExceptionThrown && e.Status == WorkflowStatus.Failure);
        }

        [Fact]
        public void ProtocolParametersAreInjectedIntoTheScope()
        {
            // Count starts at 1 from RequiredParameters and Gain is 2 from DataParameters, so the
            // script leaves Count at 1 + 2 = 3, which the engine returns.
            var protocol = Run.Protocol("Inject", "Count = Count + Gain\n");
            protocol.MetaData.Execution.DataParameters.AddAsParameter("Gain", 2);
            protocol.MetaData.Execution.RequiredParameters.AddAsParameter("Count", 1);
            var engine = new ProtocolEngine(protocol, ProductFactory.GetPlatformProduct("PortSim"), Run.Profiler());
            engine.Execute();

            Assert.Empty(engine.Exceptions);
            Assert.Equal(3, engine.Result.Metadata.Execution.ReturnedParameters["Count"].AsInt);
        }
    }
}
