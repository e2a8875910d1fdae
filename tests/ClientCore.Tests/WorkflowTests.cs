using System;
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
			foreach (var name in Shared) protocol.AddRequiredParameter(name, "");
			var step = new WorkflowProtocol(protocol);
			step.WorkflowParameters.SharedRuntimeParameters = Shared;
			return step;
		}

		/// <summary>
		/// A two-step greeting recipe on a session of a simulator product: Greet, then Shout, sharing echo
		/// </summary>
		private static void WithGreeting(string Instrument, Action<WorkflowEngine, WorkflowRecipe> Run)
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
					Step("Greet", "echo = 'hello ' + str(name)\n", "name", "echo"),
					Step("Shout", "echo = echo + '!'\n", "echo"))) { Name = "Greeting", Environment = environment };
				var engine = new WorkflowEngine(recipe);
				engine.GlobalParameters.AddAsParameter("name", "workflow");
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
					if (source.Name == "Greet") engine.Pause();
				});
				engine.Execute();
				Assert.Equal("hello workflow", recipe.Environment.SharedParameters["echo"].AsString);
				Assert.False(recipe.IsEmpty);

				engine.Events.Clear();
				engine.Continue();
				Assert.Equal("hello workflow!", recipe.Environment.SharedParameters["echo"].AsString);
				Assert.True(recipe.IsEmpty);
			});
		}
	}
}
