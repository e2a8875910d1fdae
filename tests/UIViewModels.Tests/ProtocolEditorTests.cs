/*
 * Tests check that ProtocolViewModel keeps RootStep.Steps in step with its Operations collection
 * and marks the protocol modified. They check that a container's progress restarts when a child
 * starts executing. They also check that loading skips steps whose type has no view model mapping,
 * and that IsRunOnly disables editing and Save As.
 */
using System;
using System.Collections.Generic;
using Valvabex.ClientCore;
using Valvabex.UI.ViewModels;
using Xunit;

namespace UIViewModels.Tests
{
	public class ProtocolEditorTests
	{
		public class GroupOperation : ProtocolOperationStep<ContainerStep> { }
		/// <summary>
		/// IsContainer is set so that BoxOperation can hold child operations and track their
		/// progress.
		/// </summary>
		public class BoxOperation : ProtocolOperationStep<ContainerStep> { public BoxOperation() { IsContainer = true; } }
		public class OtherStep : ContainerStep { }

		[Fact]
		public void EditedOperationsKeepTheStepTreeInOrder()
		{
			var protocol = new ProtocolViewModel() { RootStep = new ContainerStep() };
			var first = new GroupOperation() { Name = "first" };
			var second = new GroupOperation() { Name = "second" };
			protocol.Operations.Add(second);
			// The operation is inserted at index 0 after second was added, so first.Step must come
			// before second.Step in the step tree.
			protocol.Operations.Insert(0, first);
			Assert.Equal(new Step[] { first.Step, second.Step }, protocol.RootStep.Steps);
			Assert.True(protocol.IsModified);

			// Removing an operation also removes its step from RootStep.
			protocol.Operations.Remove(first);
			Assert.Equal(new Step[] { second.Step }, protocol.RootStep.Steps);
		}

		[Fact]
		public void AStartingStepStartsTheProgressOfItsContainer()
		{
			var box = new BoxOperation() { EstimatedDuration = TimeSpan.FromSeconds(90) };
			var step = new GroupOperation();
			box.Operations.Add(step);
			// Once the child starts, the container has its full estimated 90 seconds remaining.
			step.IsExecuting = true;
			Assert.Equal(TimeSpan.FromSeconds(90), box.TimeRemaining);
			step.IsExecuting = false;
			Assert.Equal(100, box.Progress);

			// Starting again resets the finished container's Progress from 100 back to 0.
			step.IsExecuting = true;
			Assert.Equal(0, box.Progress);
			Assert.Equal(TimeSpan.FromSeconds(90), box.TimeRemaining);
		}

		[Fact]
		public void AStepOfAnUnknownTypeInAContainerIsLeftOut()
		{
			var box = new ContainerStep();
			box.AddStep(new OtherStep());
			box.AddStep(new ContainerStep());
			var root = new ContainerStep();
			root.AddStep(box);
			// Only ContainerStep is mapped to a view model, so OtherStep is skipped. The count of
			// 2 is the outer box plus the nested ContainerStep.
			var protocol = new ProtocolViewModel() { RootStep = root, OperationViewModelDictionary = new Dictionary<object, Type>() { { typeof(ContainerStep), typeof(BoxOperation) } } };
			protocol.LoadOperations();
			Assert.Equal(2, protocol.GetOperationsCount());
		}

		[Fact]
		public void RunOnlyIsLastNotifiedWithEditingAndSaveAsDisabled()
		{
			var editor = new ProtocolEditorViewModel(null);
			var notified = new Dictionary<string, bool>();
			// Each flag is recorded as it stands when notified, so the assertions see its last
			// notified value.
			editor.PropertyChanged += (s, e) =>
			{
				if (e.PropertyName == "IsEditingEnabled") notified[e.PropertyName] = editor.IsEditingEnabled;
				if (e.PropertyName == "IsSaveAsEnabled") notified[e.PropertyName] = editor.IsSaveAsEnabled;
			};
			editor.IsRunOnly = true;
			Assert.False(notified["IsEditingEnabled"]);
			Assert.False(notified["IsSaveAsEnabled"]);

			// With IsReadOnly cleared, editing is enabled again even though IsRunOnly is still
			// true.
			editor.IsReadOnly = false;
			Assert.True(notified["IsEditingEnabled"]);
		}
	}
}
