/*
 * Script events double that lets a test see each message through MessageCallback.
 */
using System;

namespace TestFixture
{
	public class DummyScriptEvents : Valvabex.Scripting.ScriptEvents
	{
		public Action<object, string> MessageCallback;
		public DummyScriptEvents() : base(new Valvabex.Generics.Business.Profiler())
		{
		}

		public override void Message(object sender, string message)
		{
			// The base handling runs first, then the callback, if one is set.
			base.Message(sender, message);
			if(MessageCallback != null)
				MessageCallback(sender, message);
		}
	}
}
