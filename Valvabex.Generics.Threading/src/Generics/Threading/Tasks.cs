/*
 * Abstract base for a task made of child tasks held in TasksList and guarded by TasksLock. Adding,
 * removing, enumerating children and collecting their errors all go through this list, while
 * derived classes use mapWaitHandles and WaitTimeout to run and await the children. The group
 * counts as complete only when every child and its own flag are complete, and setting IsActive
 * spreads the value to each child.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Threading;
using Valvabex.Metadata;

namespace Valvabex.Generics.Threading
{
    public abstract class Tasks : Task,ITasks
    {
        /// <summary>
        /// Shared with derived classes to map each started child to the event they wait on.
        /// </summary>
        protected Dictionary<ITask, ManualResetEvent> mapWaitHandles = new Dictionary<ITask, ManualResetEvent>();
        protected volatile List<ITask> TasksList = new List<ITask>();
        protected volatile object TasksLock = new object();
        /// <summary>
        /// Read once from the thread pool limits in the static constructor; Add refuses to grow the
        /// list past MaxThreads.
        /// </summary>
        protected static int MaxThreads;
        protected static int MaxPortThreads;
        /// <summary>
        /// Defaults to 24 hours; replaced by the timeout constructor or by Run(Context, Timeout).
        /// </summary>
        protected TimeSpan WaitTimeout = TimeSpan.FromHours(24);

        protected Tasks()
            : base(false)
        {
        }

        static Tasks()
        {
            ThreadPool.GetMaxThreads(out MaxThreads, out MaxPortThreads);
        }

        protected Tasks(TimeSpan Timeout)
            : this()
        {
            WaitTimeout = Timeout;
        }

        public void Add(ITask ToQueue)
        {
            Validations.NotNull<ITask>(ToQueue, "ToQueue");

            // The count check runs outside the lock, and reaching the limit throws
            // OutOfMemoryException instead of queueing the task.
            if (TasksList.Count >= MaxThreads)
                throw new OutOfMemoryException();

            lock (TasksLock)
            {
                TasksList.Add(ToQueue);
            }
        }

        public void Clear()
        {
            lock (TasksLock)
            {
                // Children are marked inactive before the list is emptied.
                Abort();
                TasksList.Clear();
            }
        }

        public IEnumerator GetEnumerator()
        {
            return TasksList.GetEnumerator();
        }

        public ITask this[int Index]
        {
            get { return TasksList[Index]; }
        }

        public override bool IsComplete
        {
            // True only when every child reports complete and the group's own flag is set; with no
            // children, only the own flag counts.
            get
            {
                lock (TasksLock)
                {
                    foreach (ITask t in this)
                    {
                        if (!t.IsComplete) return false;
                    }
                }

                return base.IsComplete;
            }
            set
            {
                // The assigned value is passed to the group's own completion flag.
                base.IsComplete = value;
            }
        }

        public override bool IsActive
        {
            get { return base.IsActive; }
            set
            {
                lock (TasksLock)
                {
                    // Every child must derive from Task, since the loop casts each one.
                    foreach (Task t in TasksList)
                    {
                        t.IsActive = value;
                    }

                    base.IsActive = value;
                }
            }
        }

        public void Run(object Context, TimeSpan Timeout)
        {
            WaitTimeout = Timeout;

            Run(Context);
        }

        public override void Continue()
        {
            if (!IsComplete)
            {
                if (!IsActive)
                {
                    Run(TaskContext);
                }
                else
                {
                    // Unlike Task.Continue, an active group waits no longer than WaitTimeout.
                    OnComplete.WaitOne(WaitTimeout);
                }
            }
        }

        /// <summary>
        /// Returns a new list of the children's non-null errors as they stand at the time of the
        /// call.
        /// </summary>
        public List<Exception> Errors
        {
            get
            {
                lock (TasksLock)
                {
                    List<Exception> Result = new List<Exception>();

                    foreach (ITask t in TasksList)
                    {
                        if (t.Error != null)
                            Result.Add(t.Error);
                    }

                    return Result;
                }
            }
        }

        public override void Pause(int MSec)
        {
            foreach (var t in TasksList)
            {
                t.Pause(MSec);
            }
        }

        public override void Pause()
        {
            foreach (var t in TasksList)
            {
                t.Pause();
            }
        }

        public int Count
        {
            get { return TasksList.Count; }
        }

        public void Remove(ITask ToRemove)
        {
            Validations.NotNull<ITask>(ToRemove, "ToRemove");

            lock (TasksLock)
            {
                TasksList.Remove(ToRemove);
            }
        }

    }
}
