/*
 * Exercises product signature comparison, ParallelTasks completion and error handling, and
 * execution-audit history across an XML round trip. Step is a Task stub whose Procedure sets
 * IsComplete from its Finishes flag, and Failing throws instead, so the group tests can drive the
 * success, stuck and failure paths. Each test builds its own objects, so tests share no state.
 */
using System;
using System.Linq;
using Valvabex.Generics.Threading;
using Valvabex.Metadata;
using Valvabex.Products;
using Xunit;

namespace Security.Tests
{
    public class ProductAndThreadingTests
    {
        [Fact]
        public void SignatureDeviations()
        {
            // Firmware differs (2 against 3) and Calibration matches (5 and 5), so Firmware is the
            // only numbered field flagged.
            var expected = new ProductSignatures { Firmware = 2, Calibration = 5 };
            var found = new ProductSignatures { Info = 9, Firmware = 3, Calibration = 5 };
            found.AddAsParameter("Board", "B");

            // A zero Info expects nothing; the extra parameter makes it non-platform.
            Assert.Equal(ProductDeviation.Firmware | ProductDeviation.NonPlatform, expected.CompareTo(found));
        }

        class Step : Task
        {
            public bool Finishes = true;
            /// <summary>
            /// IsComplete mirrors Finishes, so a Step built with Finishes = false leaves its group
            /// incomplete.
            /// </summary>
            public override void Procedure(object Context) { IsComplete = Finishes; }
            public override Guid ID { get { return Guid.Empty; } }
            public override string Name { get { return "step"; } }
            public override void Pause(int MSec) { }
            public override void Pause() { }
        }

        [Fact]
        public void ParallelTasksCompleteOnlyWhenAllChildrenDo()
        {
            var done = new ParallelTasks(TimeSpan.FromSeconds(5));
            done.Add(new Step());
            done.Add(new Step());
            done.Run(null);
            Assert.True(done.IsComplete);

            // A short timeout keeps this case quick, since one child never sets IsComplete.
            var stuck = new ParallelTasks(TimeSpan.FromMilliseconds(200));
            stuck.Add(new Step());
            stuck.Add(new Step { Finishes = false });
            stuck.Run(null);
            Assert.False(stuck.IsComplete);
        }

        class Failing : Step
        {
            public override void Procedure(object Context) { throw new InvalidOperationException("step failed"); }
        }

        [Fact]
        public void ParallelTasksDoNotWaitOutTheTimeoutForAFailingChild()
        {
            var group = new ParallelTasks(TimeSpan.FromSeconds(30));
            group.Add(new Step());
            group.Add(new Failing());
            var watch = System.Diagnostics.Stopwatch.StartNew();
            group.Run(null);
            // The 10-second bound is far under the 30-second timeout, so passing shows Run
            // returned on the exception instead of waiting it out. Errors holds exactly one entry
            // carrying the thrown message.
            Assert.True(watch.Elapsed < TimeSpan.FromSeconds(10));
            Assert.Equal("step failed", group.Errors.Single().Message);
        }

        [Fact]
        public void ExecutionAuditsExtendTheStoredHistory()
        {
            var stored = new ProductRuntimeProperties();
            stored.AddExecutionAudit("first");
            // The XML round trip checks that the stored audit survives serialization, so the
            // second audit extends the reloaded history instead of starting a new one.
            var reloaded = Valvabex.Generics.Serialization.FromXML<ProductRuntimeProperties>(Valvabex.Generics.Serialization.ToXML(stored));
            reloaded.AddExecutionAudit("second");
            Assert.Equal(new[] { "first", "second" }, reloaded["ProtocolsExecuted"].AsTypeOf<string[]>());
        }
    }
}
