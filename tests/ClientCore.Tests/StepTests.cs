/*
 * Checks step trees. GenerateElements emits one BeginStep element per step in depth-first order,
 * with the step's status as JSON in the element's Text parameter. A step serialized with an empty
 * DataStepID gets a new ID when it is read back, while its child keeps its own ID.
 */
using System;
using System.IO;
using System.Linq;
using System.Runtime.Serialization;
using Valvabex.ClientCore;
using Valvabex.Generics;
using Valvabex.Protocols.Sequencer;
using Xunit;

namespace ClientCore.Tests
{
	public class StepTests
	{
		[Fact]
		public void StepTreeGeneratesBeginEventsDepthFirst()
		{
			var inner = new ContainerStep() { Name = "inner" };
			inner.AddStep(new ContainerStep() { Name = "leaf" });
			var root = new ContainerStep() { Name = "root" };
			root.AddStep(inner);
			root.AddStep(new ContainerStep() { Name = "last" });

			var sequence = ProtocolElementFactory.Sequence.Create();
			root.GenerateElements(sequence, null);

			var events = sequence.Elements.Select(e => Serialization.FromJSON<StepStatus>(e.Parameters["Text"].AsString)).ToList();
			// Depth-first order: root, then inner, then inner's leaf, and only then root's second
			// child, last.
			Assert.Equal(new[] { "root", "inner", "leaf", "last" }, events.Select(e => e.Name));
			Assert.All(events, e => Assert.Equal("BeginStep", e.Status));
			Assert.Equal(inner.DataStepID, events[1].DataStepID);
		}

		[Fact]
		public void StepStoredWithoutIdGetsOneWhenRead()
		{
			// A serializer for the base Step type reads the object back as a ContainerStep, as the
			// cast shows.
			var serializer = new DataContractSerializer(typeof(Step));
			var root = new ContainerStep() { Name = "root", DataStepID = Guid.Empty };
			root.AddStep(new ContainerStep() { Name = "child" });
			var stream = new MemoryStream();
			serializer.WriteObject(stream, root);
			stream.Position = 0;

			var back = (ContainerStep)serializer.ReadObject(stream);
			Assert.NotEqual(Guid.Empty, back.DataStepID);
			Assert.Equal(root.Steps[0].DataStepID, back.Steps[0].DataStepID);
		}
	}
}
