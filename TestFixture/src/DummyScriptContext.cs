/*
 * Minimal script context built around a caller-supplied channel; its other members return empty
 * collections, null, or new dummy objects.
 */
using Valvabex.Communication;
using Valvabex.Generics;
using Valvabex.Generics.Business;
using Valvabex.Scripting;

namespace TestFixture
{
	public class DummyScriptContext : Valvabex.Scripting.IScriptContext, IValidate, IExecutableHooks
	{
		private Channel m_Channel;
		private DummyScriptEvents m_Events;
		public DummyScriptContext(Channel CommunicationChannel)
		{
			// The channel goes through Validations.NotNull before it is stored, and
			// CommunicationChannel returns that same reference.
			m_Channel = Validations.NotNull(CommunicationChannel, "CommunicationChannel");
			m_Events = new DummyScriptEvents();
		}

		public VariableList Variables
		{
			// A new list is returned on each read, so variables added to it are not kept.
			get { return new VariableList(); }
		}
		public ScriptCollectionByName DependencyList
		{
			get { return new ScriptCollectionByName(); }
		}
		public Channel CommunicationChannel
		{
			get { return m_Channel; }
		}
		public IScriptContextRuntime Runtime
		{
			get
			{
				return new DummyScriptContextRuntime();
			}
		}
		public void Validate()
		{
		}
		public object Instrument
		{
			get { return null; }
		}
		public ScriptEvents Events
		{
			// The events object is created once per context, so a MessageCallback set on it stays
			// in effect.
			get { return m_Events; }
		}

		public object Product
		{
			get { return Dummy.Product; }
		}
		public void PreExecution()
		{
		}
		public void PostExecution()
		{
		}
	}
}
