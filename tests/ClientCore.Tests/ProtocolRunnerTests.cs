/*
 * Runs protocols through InstrumentConnection sessions and ProtocolRunner against the in-process
 * hosts. The cases are an echo protocol run to completion, a loop aborted by the user as soon as
 * it starts, and a silent 12-second step that must still complete. RunToEnd blocks on RunEnded for
 * up to 60 seconds, so a run that never ends fails the test instead of hanging it. Each session is
 * terminated in a finally block.
 */
using System;
using System.Threading;
using Valvabex.ClientCore;
using Valvabex.Protocols;
using Xunit;

namespace ClientCore.Tests
{
	[Collection("Hosts")]
	public class ProtocolRunnerTests
	{
		private static RunEndedEventArgs RunToEnd(ProtocolRunner Runner)
		{
			RunEndedEventArgs ended = null;
			var done = new ManualResetEventSlim();
			// Subscribed before RunAsync so that the end of a fast run is not missed.
			Runner.RunEnded += (s, e) => { ended = e; done.Set(); };
			Runner.RunAsync();
			Assert.True(done.Wait(TimeSpan.FromSeconds(60)), "run did not end");
			return ended;
		}

		[Fact]
		public void ConnectionRunsAProtocolAndAUserAbortEndsAnother()
		{
			InstrumentTests.StoreSimulator("Core instrument");
			var connection = new InstrumentConnection(null, "Core instrument", "proxy");
			connection.CreateSession();
			try
			{
				var echo = (Protocol)ProtocolFactory.GetFromCode("Core echo", "echoes name", InstrumentTests.Echo, ProtocolType.IronPython);
				echo.AddRequiredParameter("name", "core");
				echo.AddRequiredParameter("echo", "");
				// A plain SynchronizationContext posts callbacks to the thread pool, so runner
				// events need no UI thread.
				var ended = RunToEnd(connection.CreateProtocolRunner(echo, new SynchronizationContext()));
				Assert.Equal(ProtocolRunStatus.Completed, ended.RunInfo.Status);
				Assert.Equal("hello core", ended.Result.Metadata.Execution.ReturnedParameters["echo"].AsString);

				var loop = (Protocol)ProtocolFactory.GetFromCode("Core loop", "runs until aborted",
					"import time\nfor i in range(600):\n    Runtime.Control.Execute()\n    time.sleep(0.1)\n", ProtocolType.IronPython);
				// profiled before (a valid baseline), so the Protocol Manager runs it at once
				loop.MetaData.Execution.Metrics.Baseline.StepCount = 600;
				loop.MetaData.Execution.Metrics.Baseline.RunningTime = TimeSpan.FromSeconds(60);
				var runner = connection.CreateProtocolRunner(loop, new SynchronizationContext());
				// Abort is requested from the RunStarted handler, so the loop stops long before
				// its 600 passes.
				runner.RunStarted += (s, e) => runner.AbortAsync();
				ended = RunToEnd(runner);
				Assert.Equal(ProtocolRunStatus.Aborted, ended.RunInfo.Status);
				Assert.Contains("Aborted by user", ended.RunInfo.AbortReason);
			}
			finally
			{
				connection.TerminateSession();
			}
		}

		[Fact]
		public void QuietStepLongerThanTheIdleWaitCompletes()
		{
			InstrumentTests.StoreSimulator("Quiet instrument");
			var connection = new InstrumentConnection(null, "Quiet instrument", "proxy");
			connection.CreateSession();
			try
			{
				// no event for longer than the runner's 10 s idle wait while the task still runs
				var quiet = (Protocol)ProtocolFactory.GetFromCode("Core quiet", "sleeps", "import time\ntime.sleep(12)\n", ProtocolType.IronPython);
				// A baseline of one step lasting 12 s matches the script's single sleep.
				quiet.MetaData.Execution.Metrics.Baseline.StepCount = 1;
				quiet.MetaData.Execution.Metrics.Baseline.RunningTime = TimeSpan.FromSeconds(12);
				var ended = RunToEnd(connection.CreateProtocolRunner(quiet, new SynchronizationContext()));
				Assert.Equal(ProtocolRunStatus.Completed, ended.RunInfo.Status);
			}
			finally
			{
				connection.TerminateSession();
			}
		}
	}
}
