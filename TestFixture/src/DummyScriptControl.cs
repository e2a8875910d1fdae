/*
 * Workflow control double that always reports Started; the abort and pause methods raise their
 * events, and most other calls do nothing.
 */
using System;
using System.Threading;
using Valvabex.Generics;
using Valvabex.Generics.Business;

namespace TestFixture
{
	public class DummyScriptControl : IWorkflowControl
	{
		private IProfiler m_Profiler = new Profiler();

		public DummyScriptControl()
		{
			this.AbortSource = new System.InvalidOperationException("Aborted");
		}
		public void Reset()
		{
		}
		public event FlowControlHandler OnAbort;
		public void Abort()
		{
			// Checking for subscribers first avoids a NullReferenceException when none are
			// attached; an abort does not change Status.
			if(OnAbort != null)
				OnAbort(null);
		}
		public event FlowControlHandler OnPaused;
		public void Pause(int MSec)
		{
			// Blocks the calling thread for MSec milliseconds, then raises OnPaused with that
			// value; for example, Pause(500) waits half a second and then passes 500.
			System.Threading.Thread.Sleep(MSec);

			if(OnPaused != null)
				OnPaused(MSec);
		}
		public void Pause()
		{
			// This overload does not wait and raises OnPaused with null.
			if(OnPaused != null)
				OnPaused(null);
		}
		public void WaitForMessage(string Message)
		{
		}
		public string WaitForMessages(System.Collections.Generic.IList<string> Messages)
		{
			return null;
		}
		public void Continue()
		{
		}
		public void AssertAbort()
		{
		}
		public void Execute()
		{
		}
		public void Execute(bool BlockThread)
		{
		}
		public void PauseRequest(int MSec = 0)
		{
		}
		public Valvabex.Generics.Business.IProfiler Profiler
		{
			get
			{
				return m_Profiler;
			}
		}
		public WorkflowStatus Status
		{
			get { return WorkflowStatus.Started; }
		}
		public Exception AbortSource { get; set; }
		public object WaitForRPCReply(Guid? ID = default(Guid?))
		{
			return null;
		}
	}
}
