using log4net;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Valvabex.Generics
{
	/// <summary>
	/// Multi-Threaded processing
	/// </summary>
	public class LoadBalancedProcessor<TWork, TContext>
        where TContext : class
	{
		private Queue<TWork> m_Pending;
		private ILog m_Log = Log.Initialize();

		/// <param name="Items"></param>
		public LoadBalancedProcessor(IEnumerable<TWork> Items)
		{
			// The queue is filled once. Pending shrinks as items are dequeued, while Total keeps
			// the starting count.
			m_Pending = new Queue<TWork>(Items);

			Total = Pending;
			Processed = 0;
		}

        /// <summary>
		/// How many tasks are currently active
		/// </summary>
		private List<Task> m_Tasks = new List<Task>();
		private int m_TasksMaxCount = 8;
		private int m_TaskYieldMSec = 5;

		/// <summary>
		/// How many tasks can run in parallel
		/// </summary>
		public virtual int ThreadCount
		{
			get { return m_TasksMaxCount; }

			set { lock (this) m_TasksMaxCount = value; }
		}

		/// <summary>
		/// How many items were available at the beginning of processing
		/// </summary>
		public virtual int Total { get; protected set; }

		/// <summary>
		/// How many items have been processed
		/// </summary>
		public virtual int Processed { get; protected set; }

		/// <summary>
		/// How many items are still to be processed
		/// </summary>
		public virtual int Pending { get { return m_Pending.Count; } }

		/// <summary>
		/// Whether updates on progress should be printed via log4net
		/// </summary>
		public bool Verbose { get; set; }

		/// <summary>
		/// Any shared context required for processing
		/// </summary>
		public virtual TContext ProcessContext { get; set; }

		/// <summary>
		/// Multi-Threaded processing task
		/// </summary>
		/// <param name="ProcessTask"></param>
		/// <param name="Timeout"></param>
		/// <returns></returns>
		public virtual int Process(Action<TWork, TContext> ProcessTask, TimeSpan? Timeout = null)
		{
			// The instance lock serializes Process calls and ThreadCount changes. The work itself
			// runs on pool tasks outside the lock.
			lock (this)
			{
				if (null == Timeout) Timeout = TimeSpan.FromHours(24);

				int _LastPercentage = 0;

				while (Pending > 0)
				{
					// If there are already too many tasks, wait for completion
					if (m_Tasks.Count > m_TasksMaxCount)
					{
						// The check uses > rather than >=, so up to ThreadCount + 1 tasks can be
						// in flight. Finished tasks are polled every 5 ms and pruned once any
						// completes.
						if (-1 != Task.WaitAny(m_Tasks.ToArray(), m_TaskYieldMSec))
							m_Tasks.RemoveAll((Task t) => { return t.IsCompleted; });
					}
					else
					{
						TWork _ToProcess = m_Pending.Dequeue();

						// Counts items dispatched, not finished, including those whose task
						// throws.
						Processed++;

						var _NewTask = Task.Factory.StartNew(() =>
						{
							try
							{
								// Exceptions are logged as warnings and swallowed, so a failing
								// item never stops the run.
								ProcessTask(_ToProcess, ProcessContext);
							}
							catch (Exception ex) { m_Log.Warn(ex); }
						});
						m_Tasks.Add(_NewTask);

						// Total is at least 1 here because the loop runs only while items remain.
						// With Total 25, item 10 logs 40% and item 25 logs 100%. Starting
						// _LastPercentage at 0 keeps 0% from being logged.
						int _CurrentPercentage = 100 * Processed / Total;
						if (_CurrentPercentage % 10 == 0 && _LastPercentage != _CurrentPercentage)
						{
							if (Verbose) m_Log.DebugFormat("{0,3}% complete", _CurrentPercentage);

							_LastPercentage = _CurrentPercentage;
						}

						// clean up
						if (-1 != Task.WaitAny(m_Tasks.ToArray(), 0 /* do not block */))
							m_Tasks.RemoveAll((Task t) => { return t.IsCompleted; });
					} // load balancing
				} // for each work item

				// Waits up to Timeout, 24 hours by default, for the remaining tasks. Tasks still
				// running after that are not cancelled.
				Task.WaitAll(m_Tasks.ToArray(), Timeout.Value);

				if (Verbose) m_Log.DebugFormat("{0} items processed", Total);

				return Processed;
			} // synchronized instance
		} // process
	} // class
} // namespace
