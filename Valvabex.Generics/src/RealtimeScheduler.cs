/*
 * Runs a timed loop for the given lifetime and raises OnTrigger once per timer tick until that
 * time passes or Abort is called. Execute holds a lock on the instance for the whole run, so two
 * runs on one scheduler cannot overlap. Each trigger runs on its own task, and Execute returns
 * only after all recorded tasks have finished.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Utils = Valvabex.Generics.Utilities;
using Ext = Valvabex.Generics.Extensions;

namespace Valvabex.Generics
{
	public class RealtimeScheduler
	{
		#region PROPERTIES

		public TimeSpan Lifetime { get; protected set; }

		#endregion

		#region FIELDS
		
		protected volatile bool AbortRequested;
		protected ITimer Timer;		
		
		#endregion

		#region EVENTS

		public event EventHandler<RealtimeScheduleArgs> OnTrigger;


		protected List<Task> TriggerRelayTasks = new List<Task>();

		/// <summary>
		/// Handlers run on a new task so a slow subscriber does not hold up the loop; each task is
		/// recorded so that Execute can wait for it.
		/// </summary>
		protected virtual void TryRelayTrigger(RealtimeScheduleArgs Args)
		{
			if (OnTrigger != null)
			{
				lock (TriggerRelayTasks)
				{
					var relayTask = Task.Factory.StartNew(() => OnTrigger(this, Args), TaskCreationOptions.AttachedToParent);
					TriggerRelayTasks.Add(relayTask);
				}
			}
		}

		#endregion

		#region CONSTRUCTOR

		public RealtimeScheduler(ITimer Timer, TimeSpan Lifetime)
		{
			Validations.NotNull(Timer, "Timer");
			Validations.IsTrue(!Timer.IsRunning, "Timer is already running", true);

			// Set real-time thread priority
			Thread.CurrentThread.Priority = ThreadPriority.Highest;
			this.Lifetime = Lifetime;
			this.Timer = Timer;
		}

		#endregion

		#region HELPERS

		protected virtual Object GetContext()
		{
			return null;
		}

		#endregion

		public void Execute()
		{
			lock (this)
			{
				if (Lifetime == TimeSpan.Zero)
				{
					throw new InvalidOperationException("Scheduler already executed");
				}
				
				var ScheduleStarted = DateTime.Now;
				var ExpectedOffset = TimeSpan.FromMilliseconds(1);
				// The flag is reset here, so an Abort made before Execute starts has no effect on
				// the run.
				AbortRequested = false;
				var index = 0;
				while (Lifetime > DateTime.Now - ScheduleStarted && !AbortRequested)
				{
					var loopStarted = DateTime.Now;
					// ExpectedOffset is how far the previous pass overran the timer's lifetime.
					// With a 12 ms pass and a 10 ms Timer.Lifetime the next call gets -(1 + 2) =
					// -3, and the first call gets -2.
					Timer.Execute(-(+1 + ExpectedOffset.TotalMilliseconds)); // let tick slightly faster (at least 1ms faster) so that extra ticks can be trigger
					
					TryRelayTrigger(new RealtimeScheduleArgs{ Context = GetContext(), Elapsed = DateTime.Now - ScheduleStarted, Index = ++index});
					ExpectedOffset = DateTime.Now - loopStarted - Timer.Lifetime;
				}				
				Task.WaitAll(TriggerRelayTasks.ToArray());
			}
		}

		public void Abort()
		{
			AbortRequested = true;
			Timer.Abort();
		}			
	}
}
