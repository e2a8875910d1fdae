/*
 * Runtime doubles: a runtime whose events and control objects are created once per instance, and
 * an events publisher that the runtime events are built on.
 */
using Valvabex.Generics;
using Valvabex.Generics.Business;
using Valvabex.Scripting;

namespace TestFixture
{
	public class DummyScriptContextRuntime : Valvabex.Scripting.IScriptContextRuntime, IValidate
	{
		private IScriptEventsRuntime m_Events = new DummyScriptRuntimeEvents();
		private DummyScriptControl m_Control = new DummyScriptControl();

		public IScriptEventsRuntime Events { get { return m_Events; } }
		public Valvabex.Generics.Business.IWorkflowControl Control { get { return m_Control; } }

		public VariableList Execute(string Name)
		{
			// The Name argument is ignored and an empty list is returned.
			return new VariableList();
		}
		public void Validate()
		{
		}
		public object Instrument
		{
			// Every read builds a new DummyProxy through its parameterless constructor, which
			// fills in the Dummy product and protocol.
			get { return new DummyProxy(); }
		}
		public object Product
		{
			get { return Dummy.Product; }
		}
	}

	public class DummyScriptRuntimeEvents : DummyScriptEventsPublisher, IScriptEventsRuntime
	{
	}

	public class DummyScriptEventsPublisher : ScriptEvents
	{
		public DummyScriptEventsPublisher() : base(new Profiler())
		{
		}

		public void Info(object Sender, Valvabex.Generics.Business.DataAcquisition.DataEventArgs Args)
		{
			// Wraps the data arguments in a Message event with status Started and publishes it
			// through the base ScriptEvents.
			base.Publish(Sender, new Event(EventType.Message, WorkflowStatus.Started, Args));
		}
	}
}
