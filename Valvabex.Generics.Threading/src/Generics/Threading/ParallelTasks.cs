/*
 * Runs each unfinished child of a group on its own background thread and blocks until their
 * completion events are signalled or the group timeout passes. Procedure walks the children, queue
 * starts a thread per task and records its OnComplete event in the shared mapWaitHandles field,
 * and execute drops finished entries and waits on the rest. With dependency execution on, nested
 * groups run and are awaited before the other children start. A whole run holds the object's lock,
 * which Abort(TimeSpan) also takes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;

namespace Valvabex.Generics.Threading
{
    public class ParallelTasks : Tasks
    {
        /// <summary>
        /// When true, child groups (ITasks) are run and awaited before any other child is started.
        /// </summary>
        private bool m_DependencyExecution;

        private Guid m_ID = Guid.NewGuid();
        private string m_Name = string.Empty;

        public ParallelTasks()
            :base()
        {
        }

        public ParallelTasks(bool DependencyExecution)
        {
            m_DependencyExecution = DependencyExecution;
        }

        public ParallelTasks(TimeSpan Timeout)
            : this(Timeout, false)
        {
        }

        public ParallelTasks(TimeSpan Timeout, bool DependencyExecution)
            : base(Timeout)
        {
            m_DependencyExecution = DependencyExecution;
        }

        /// <summary>
        /// Returns true at once when every recorded task already reports complete; otherwise it
        /// returns the result of WaitAll, which is false when WaitTimeout passes first.
        /// </summary>
        private bool execute(ref Dictionary<ITask, ManualResetEvent> mapWaitHandles)
        {
            List<ITask> ToRemove = new List<ITask>();
            foreach (ITask item in mapWaitHandles.Keys)
            {
                if (item.IsComplete)
                    ToRemove.Add(item);
            }

            foreach (ITask item in ToRemove)
            {
                mapWaitHandles.Remove(item);
            }

            if (mapWaitHandles.Count == 0)
                return true;

            WaitHandle[] Handles = mapWaitHandles.Values.ToArray();

            // WaitAll accepts at most 64 handles, which is why queue waits on the current batch
            // once it reaches that size.
            return WaitHandle.WaitAll(Handles, WaitTimeout, true);
        }

        private bool queue(ITask task, object context
            , ref Dictionary<ITask, ManualResetEvent> mapWaitHandles)
        {
            // Tasks already in the map are skipped, so a nested group started in the dependency
            // pass is not started again in the main pass.
            if (mapWaitHandles.ContainsKey(task))
                return true;

            // At 64 pending handles, waits for the current batch before starting this task.
            if (mapWaitHandles.Count >= 64 && !execute(ref mapWaitHandles))
                return false;

            Thread th = new Thread(delegate()
            {
                try
                {
                    task.Procedure(context);
                }
                catch (Exception e)
                {
                    task.Error = e;
                    // A failing task signals its own OnComplete so the group does not wait for it.
                    task.OnComplete.Set();
                }
            });
            th.Name = "TasksParallel " + th.ManagedThreadId.ToString();
            th.IsBackground = true;
            th.Start();

            mapWaitHandles.Add(task, task.OnComplete);

            return true;
        }

        public override void Procedure(object Context)
        {
            lock (this)
            {
                //Build map with handlers that we will wait for
                if (m_DependencyExecution)
                {
                    foreach (ITask task in this)
                    {
                        if (!task.IsComplete && task is ITasks)
                        {
                            queue(task, Context, ref mapWaitHandles);
                        }
                    }

                    execute(ref mapWaitHandles);
                }


                foreach (ITask task in this)
                {
                    if (!task.IsComplete)
                    {
                        queue(task, Context, ref mapWaitHandles);
                    }
                }

                // The group counts as complete only when the final wait sees every started task
                // signalled within WaitTimeout.
                IsComplete = execute(ref mapWaitHandles);
            }
        }

        public void Abort(TimeSpan Timeout)
        {
            base.Abort();

            lock (this)
            {
                WaitHandle[] Handles = mapWaitHandles.Values.ToArray();

                if (Handles.Length > 0)
                    WaitHandle.WaitAll(Handles, Timeout, true);
            }
        }

        public void Fork(object Context)
        {
            // A zero timeout makes the final WaitAll return at once, so Fork starts the threads
            // and returns while they keep running in the background.
            Run(Context, TimeSpan.FromMilliseconds(0));
        }

        public override Guid ID
        {
            get { return m_ID; }
        }

        public override string Name
        {
            get 
            {
                return string.IsNullOrWhiteSpace(m_Name) ? ID.ToString() : m_Name;
            }
        }

    }
}
