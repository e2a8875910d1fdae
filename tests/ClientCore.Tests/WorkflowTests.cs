/*
 * Runs two-step workflow recipes through a WorkflowEngine on a Protocol Manager session of a
 * simulator product. Step wraps IronPython code as a WorkflowProtocol whose listed names are both
 * required and shared runtime parameters, which is how echo passes from Greet to Shout.
 * WithGreeting starts the session, builds the recipe (Greet, or a given first step, then Shout),
 * and seeds the globals name and greets. It then hands the engine and recipe to the test, and
 * terminates and disconnects the session afterwards. The cases are a full run, a pause after Greet
 * followed by Continue, and an abort of a long first step.
 */
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Valvabex.ClientCore;
using Valvabex.Protocols;
using Valvabex.WorkflowManager;
using Valvabex.WorkflowManager.Interfaces;
using Xunit;

namespace ClientCore.Tests
{
	[Collection("Hosts")]
	public class WorkflowTests
	{
		private static WorkflowProtocol Step(string Name, string Code, params string[] Shared)
		{
			var protocol = (Protocol)ProtocolFactory.GetFromCode(Name, Name, Code, ProtocolType.IronPython);
			// Each shared name is also added as a required parameter with an empty default.
			foreach (var name in Shared) protocol.AddRequiredParameter(name, "");
			var step = new WorkflowProtocol(protocol);
			step.WorkflowParameters.SharedRuntimeParameters = Shared;
			return step;
		}

		/// <summary>
		/// A two-step greeting recipe on a session of a simulator product: Greet, then Shout, sharing echo
		/// </summary>
		private static void WithGreeting(string Instrument, Action<WorkflowEngine, WorkflowRecipe> Run, WorkflowProtocol First = null)
		{
			var product = InstrumentTests.StoreSimulator(Instrument);
			Guid session;
			new ProtocolHelper().StartSession(product, out session);
			var protocols = new Valvabex.ProtocolManager.Client();
			protocols.Connect(session);
			try
			{
				var environment = new WorkflowEnvironment()
				{
					ProtocolManager = protocols,
					StorageManager = new Valvabex.StorageManager.Client(),
					ResultManager = new Valvabex.ResultManager.Client(),
				};
				var recipe = new WorkflowRecipe(new WorkflowSegment(
					First ?? Step("Greet", "echo = 'hello ' + str(name)\ngreets = str(int(greets) + 1)\n", "name", "echo", "greets"),
					Step("Shout", "echo = echo + '!'\n", "echo")) { SegmentAttributes = WorkflowSegmentAttributes.AbortWorkflowOnFailure })
					{ Name = "Greeting", Environment = environment };
				var engine = new WorkflowEngine(recipe);
				engine.GlobalParameters.AddAsParameter("name", "workflow");
				// greets is seeded as the string "0". Greet's int(greets) + 1 turns it into "1".
				engine.GlobalParameters.AddAsParameter("greets", "0");
				Run(engine, recipe);
			}
			finally
			{
				protocols.Terminate();
				protocols.Disconnect();
			}
		}

		[Fact]
		public void EngineRunsARecipeThroughTheProtocolManager()
		{
			WithGreeting("Workflow instrument", (engine, recipe) =>
			{
				engine.Execute();

				// Greet sets "hello " + "workflow", then Shout appends "!". IsEmpty is true once
				// both steps have run.
				Assert.Equal("hello workflow!", recipe.Environment.SharedParameters["echo"].AsString);
				Assert.True(recipe.IsEmpty);
			});
		}

		[Fact]
		public void PausedRecipeStopsAfterItsRunningProtocolAndContinues()
		{
			WithGreeting("Pausing instrument", (engine, recipe) =>
			{
				engine.Events.Register(WorkflowEventType.Execute, (source, request, data) =>
				{
					// Pause is requested on Greet's Execute event. Execute then returns after
					// Greet, with Shout still in the recipe.
					if (source.Name == "Greet") engine.Pause();
				});
				engine.Execute();
				Assert.Equal("hello workflow", recipe.Environment.SharedParameters["echo"].AsString);
				Assert.False(recipe.IsEmpty);

				// Handlers are cleared so that Continue does not pause on a further event.
				engine.Events.Clear();
				engine.Continue();
				Assert.Equal("hello workflow!", recipe.Environment.SharedParameters["echo"].AsString);
				Assert.Equal("1", recipe.Environment.SharedParameters["greets"].AsString);
				Assert.True(recipe.IsEmpty);
			});
		}

		[Fact]
		public void AbortedRecipeEndsItsRunningProtocolAndRunsNoMore()
		{
			var loop = Step("Loop", "import time\nfor i in range(600):\n    Runtime.Control.Execute()\n    time.sleep(0.1)\n");
			// profiled before (a valid baseline), so the Protocol Manager runs it at once
			loop.Protocol.MetaData.Execution.Metrics.Baseline.StepCount = 600;
			loop.Protocol.MetaData.Execution.Metrics.Baseline.RunningTime = TimeSpan.FromSeconds(60);
			WithGreeting("Aborting instrument", (engine, recipe) =>
			{
				// aborted once the Protocol Manager runs it as a task
				Task.Run(() =>
				{
					// Executing holds a non-empty ID once the Protocol Manager runs the step as a
					// task. The wait lasts up to 30 s before the abort.
					if (SpinWait.SpinUntil(() => recipe.Environment.Executing.Values.Any(i => i.ID != Guid.Empty), TimeSpan.FromSeconds(30)))
						engine.Abort();
				});
				// Execute runs on a task bounded at 45 s, so a run that never ends fails the test
				// instead of hanging it.
				Assert.True(Task.Run(() => engine.Execute()).Wait(TimeSpan.FromSeconds(45)), "recipe did not end");
				Assert.True(loop.Attributes.HasFlag(WorkflowNodeAttributes.IsError));
				// echo is absent because Loop replaced Greet and Shout never ran after the aborted
				// step.
				Assert.False(recipe.Environment.SharedParameters.ContainsKey("echo"));
				Assert.False(recipe.IsEmpty);
			}, loop);
		}
	}
}
