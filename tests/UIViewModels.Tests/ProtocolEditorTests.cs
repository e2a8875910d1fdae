using Valvabex.ClientCore;
using Valvabex.UI.ViewModels;
using Xunit;

namespace UIViewModels.Tests
{
	public class ProtocolEditorTests
	{
		public class GroupOperation : ProtocolOperationStep<ContainerStep> { }

		[Fact]
		public void EditedOperationsKeepTheStepTreeInOrder()
		{
			var protocol = new ProtocolViewModel() { RootStep = new ContainerStep() };
			var first = new GroupOperation() { Name = "first" };
			var second = new GroupOperation() { Name = "second" };
			protocol.Operations.Add(second);
			protocol.Operations.Insert(0, first);
			Assert.Equal(new Step[] { first.Step, second.Step }, protocol.RootStep.Steps);
			Assert.True(protocol.IsModified);

			protocol.Operations.Remove(first);
			Assert.Equal(new Step[] { second.Step }, protocol.RootStep.Steps);
		}
	}
}
