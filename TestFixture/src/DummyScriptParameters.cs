/*
 * Script parameters that start with one CommunicationChannel entry, whose value comes from
 * ChannelFactory.Connect.
 */
using Valvabex.Communication;
using Valvabex.Generics;

namespace TestFixture
{
	public class DummyScriptParameters : Valvabex.Scripting.ScriptParameters
	{
		public DummyScriptParameters()
		{
			base.Add(new Parameter() { Name = "CommunicationChannel", Value = ChannelFactory.Connect("NULL") });
		}
	}
}
