/*
 * Tracks protocol tasks run on behalf of sessions. Execute registers each new task in static maps
 * from task ID to its owning session and to the task object, adds it to the shared ParallelTasks
 * set, forks it and can optionally wait for it. Later calls look tasks up by ID, and
 * AssertSessionTask checks that the calling session owns the task unless the service identity is a
 * local administrator. All state is static, so every instance shares the same tasks and maps, and
 * each constructor call replaces the shared subscriptions and session manager. Most operations
 * lock ActiveTasks, and TaskIDtoSessionID also takes its own lock wherever it is changed and in
 * RelayTaskEvent.
 */
using log4net;
using Valvabex.Generics;
using Valvabex.Generics.Business;
using Valvabex.Generics.Threading;
using Valvabex.ProtocolManager.Contracts;
using Valvabex.Protocols;
using Valvabex.Results;
using Valvabex.Security;
using Valvabex.Sessions;
using System;
using System.Collections.Generic;

namespace Valvabex.ProtocolManager.Impl
{
    internal class ProtocolTasks
    {
        #region internal members

        internal static ILog Logger = Log.Initialize();
        /// <summary>
        /// Holds every forked task, running or finished, until Remove takes it out. It also serves
        /// as the main lock for task operations.
        /// </summary>
        internal static ParallelTasks ActiveTasks = new ParallelTasks();
        /// <summary>
        /// Null until a ProtocolTasks instance is constructed. Used by RelaySessionEvent to deliver
        /// events to subscribers.
        /// </summary>
        internal static Subscriptions ActiveSubscriptions = null;
        /// <summary>
        /// Null until a ProtocolTasks instance is constructed. Used by IsSessionReady and AbortAll.
        /// </summary>
        internal static SessionManager ActiveSessions = null;
        /// <summary>
        /// Owning session per task ID. It is filled by Execute and emptied only by the Remove
        /// overloads, so finished tasks stay listed until removed.
        /// </summary>
        internal static Dictionary<Guid, Guid> TaskIDtoSessionID = new Dictionary<Guid, Guid>();
        internal static Dictionary<Guid, ProtocolTask> TaskIDtoTask = new Dictionary<Guid, ProtocolTask>();
        #endregion internal members

        #region private methods
        /// <summary>
        /// The checks run in a fixed order: the task ID must be known, then the session must own it
        /// (local administrators skip this check), then a task object must exist. Each failure
        /// throws before the task is touched.
        /// </summary>
        private void AssertSessionTask(Guid SessionID, Guid TaskID)
        {
            if (!TaskIDtoSessionID.ContainsKey(TaskID))
            {
                throw new ArgumentException("Invalid task identifier");
            }
            if ((!SecurityUtils.IsLocalAdministrator(new ServiceIdentity())) && (TaskIDtoSessionID[TaskID] != SessionID))
            {
                throw new ArgumentException("Task does not belong to this session");
            }
            if (!TaskIDtoTask.ContainsKey(TaskID))
            {
                throw new InvalidOperationException("Invalid task operation");
            }
        }
        /// <summary>
        /// Used by Message, Pause and Continue, which only make sense while the task is still
        /// running.
        /// </summary>
        private void AssertTaskActive(Guid SessionID, Guid TaskID)
        {
            AssertSessionTask(SessionID, TaskID);
            if (TaskIDtoTask[TaskID].IsComplete) throw new InvalidOperationException("Task is inactive");
        }
        /// <summary>
        /// Gives a running task up to five seconds to signal OnComplete before requiring that it is
        /// complete. Remove calls this so a task is not dropped while still running.
        /// </summary>
        private void AssertTaskInactive(Guid SessionID, Guid TaskID)
        {
            AssertSessionTask(SessionID, TaskID);
            if (!TaskIDtoTask[TaskID].IsComplete)
            {
                Logger.DebugFormat("Task '{0}' is still active, waiting for it to complete.", TaskID);
                if (TaskIDtoTask[TaskID].OnComplete.WaitOne(TimeSpan.FromSeconds(5))) Logger.DebugFormat("Task '{0}' has completed.", TaskID);
                Validations.IsTrue(TaskIDtoTask[TaskID].IsComplete, "Task is active");
            }
        }
        #endregion private methods

        /// <summary>
        /// Decides from the first task in ActiveTasks that belongs to the session. That session is
        /// ready when its communication channel is active and the task is not. A session with no
        /// tasks counts as ready.
        /// </summary>
        internal static bool IsSessionReady(Guid SessionID)
        {
            lock (ActiveTasks)
            {
                for (int i = 0; i < ActiveTasks.Count; ++i)
                {
                    ProtocolTask pTask = ActiveTasks[i] as ProtocolTask;
                    if (null != pTask)
                    {
                        if (TaskIDtoSessionID.ContainsKey(pTask.ID) && TaskIDtoSessionID[pTask.ID] == SessionID)
                        {
                            return ActiveSessions[SessionID].Properties.CommunicationChannel?.IsActive == true && !pTask.IsActive;
                        }
                    }
                }
            }
            return true;
        }

        /// <summary>
        /// Both arguments must be non-null. Because the fields are static, this replaces the
        /// subscriptions and session manager used by every instance.
        /// </summary>
        public ProtocolTasks(Subscriptions Subscriptions, SessionManager Sessions)
        {
            ActiveSubscriptions = (Subscriptions)Validations.NotNull(Subscriptions, "Subscriptions");
            ActiveSessions = (SessionManager)Validations.NotNull(Sessions, "Sessions");
        }

        public void RelaySessionEvent(Guid SessionID, string SenderName, Event Payload)
        {
            ActiveSubscriptions.RelayEvent(SessionID, SenderName, Payload);
        }
        /// <summary>
        /// The owning session is read under the map's lock and the event is relayed after the lock
        /// is released. An unknown task ID only logs a warning.
        /// </summary>
        public void RelayTaskEvent(Guid TaskID, string SenderName, Event Payload)
        {
            Guid sessionID;
            lock (TaskIDtoSessionID)
            {
                if (!TaskIDtoSessionID.ContainsKey(TaskID))
                {
                    Logger.WarnFormat("Failed to relay event, task '{0}' does not exist", TaskID);
                    return;
                }

                sessionID = TaskIDtoSessionID[TaskID];
            }
            RelaySessionEvent(sessionID, SenderName, Payload);
        }

        /// <summary>
        /// Execute asynchronously. 
        /// </summary>
        /// <param name="WaitTimeout">
        ///   If specified, execution will be synchronous.  The method will wait for the specified timeout for the task to complete.
        /// </param>
        public bool Execute(Guid SessionID, Protocols.IProtocolEngine ToExecute, TimeSpan? WaitTimeout = null)
        {
            // Holding ActiveTasks keeps the registration steps together, so other threads never
            // see a task in only some of the collections.
            lock (ActiveTasks)
            {
                ProtocolTask task = new ProtocolTask(ToExecute, this);

                // Both maps are filled before Fork so that the task can be resolved by ID, for
                // example by RelayTaskEvent or the Assert checks, from the moment it runs. A
                // duplicate task ID makes Add throw.
                lock (TaskIDtoSessionID) TaskIDtoSessionID.Add(task.ID, SessionID);
                TaskIDtoTask.Add(task.ID, task);
                ActiveTasks.Add(task);
                ActiveTasks.Fork(this);

                if (!WaitTimeout.HasValue) return true;

                // A synchronous wait gives up the lock until completion or the timeout (Monitor.Wait
                // releases it at every level this thread holds, a caller's too), so other clients'
                // task operations go on meanwhile.
                DateTime waitUntil = DateTime.UtcNow + WaitTimeout.Value;
                while (!task.OnComplete.WaitOne(0) && DateTime.UtcNow < waitUntil)
                    System.Threading.Monitor.Wait(ActiveTasks, 50);
                // Completion is checked again after the wait. With a two-second timeout, the loop
                // above polls at most about forty times.
                bool isSignaled = task.OnComplete.WaitOne(0);

                // An error recorded by the task is rethrown even if the wait timed out. Otherwise
                // the result is false on timeout and true on completion.
                if (null != task.Error) throw task.Error;

                return isSignaled;
            }
        }

        public void Enumerate(out TaskList Enumerated)
        {
            Enumerate(Guid.Empty, out Enumerated);
        }
        /// <summary>
        /// Guid.Empty matches tasks of every session. Tasks with no session mapping are skipped,
        /// and each entry pairs the task's identity with its protocol names and progress.
        /// </summary>
        public void Enumerate(Guid SessionID, out TaskList Enumerated)
        {
            lock (ActiveTasks)
            {
                Enumerated = new TaskList();
                foreach (object task in ActiveTasks)
                {
                    ProtocolTask pTask = task as ProtocolTask;
                    if (null != pTask)
                    {
                        if (TaskIDtoSessionID.ContainsKey(pTask.ID))
                        {
                            if ((SessionID == Guid.Empty) || TaskIDtoSessionID[pTask.ID] == SessionID)
                            {
                                TaskID id = new TaskID() { ID = pTask.ID, Name = pTask.Name, IsActive = pTask.IsActive };
                                IProtocol p = pTask.Engine.Protocol;
                                TaskInfo info = new TaskInfo() { Name = p.Name, DisplayName = p.DisplayName, Progress = pTask.ProgressMonitor.PercentageComplete, EndingIn = pTask.ProgressMonitor.EndingIn.ToString(), Complete = pTask.IsComplete };
                                Enumerated.Add(id, info);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Aborts the task whether or not it has finished, after the ownership check.
        /// </summary>
        public void Abort(Guid SessionID, Guid TaskID)
        {
            lock (ActiveTasks)
            {
                AssertSessionTask(SessionID, TaskID);
                TaskIDtoTask[TaskID].Abort();
            }
        }

        public void Message(Guid SessionID, Guid TaskID, string Message)
        {
            lock (ActiveTasks)
            {
                AssertTaskActive(SessionID, TaskID);
                TaskIDtoTask[TaskID].Message(Message);
            }
        }

        /// <summary>
        /// Hands the reply to every task owned by the session, not to one chosen task.
        /// </summary>
        public void RPC(Guid SessionID, Guid RPCID, object Reply)
        {
            lock (ActiveTasks)
            {
                foreach (ProtocolTask task in ActiveTasks)
                {
                    if (TaskIDtoSessionID[task.ID] != SessionID) continue; // do not service calls for people who are not connected.
                    task.RPC(RPCID, Reply);
                }
            }
        }

        /// <summary>
        /// Aborts every task mapped to the session that still has a task object, while leaving it
        /// registered. Remove has to be called separately to drop the tasks.
        /// </summary>
        public void Abort(Guid SessionID)
        {
            Logger.DebugFormat("Aborting session '{0}'", SessionID);
            lock (ActiveTasks)
            {
                foreach (Guid taskID in TaskIDtoSessionID.Keys)
                {
                    ProtocolTask task;
                    if ((TaskIDtoSessionID[taskID] == SessionID) && TaskIDtoTask.TryGetValue(taskID, out task))
                    {
                        Logger.DebugFormat("Aborting task '{0}'", taskID);
                        task.Abort();
                        Logger.DebugFormat("Task '{0}' aborted", taskID);
                    }
                }
            }
            Logger.DebugFormat("Session '{0}' aborted", SessionID);
        }
        /// <summary>
        /// Locks the instance rather than ActiveTasks, because Abort takes the ActiveTasks lock
        /// itself for each session. Sessions are removed from the session manager only after the
        /// loop has aborted the tasks of all of them.
        /// </summary>
        public void AbortAll(bool AndTerminate = true)
        {
            lock (this)
            {
                List<Guid> sessionsToRemove = new List<Guid>();
                foreach (Guid sessionID in ActiveSessions.Enumerate().Keys)
                {
                    Abort(sessionID);
                    if (AndTerminate) sessionsToRemove.Add(sessionID);
                }

                foreach (Guid sessionID in sessionsToRemove)
                {
                    ActiveSessions.Remove(sessionID);
                }
            }
        }

        public void Pause(Guid SessionID, Guid TaskID, TimeSpan Duration)
        {
            lock (ActiveTasks)
            {
                AssertTaskActive(SessionID, TaskID);
                // The duration is truncated to whole milliseconds, so 1.5009 seconds pauses for
                // 1500 ms.
                TaskIDtoTask[TaskID].Pause((int)Duration.TotalMilliseconds);
            }
        }
        public void Continue(Guid SessionID, Guid TaskID)
        {
            lock (ActiveTasks)
            {
                AssertTaskActive(SessionID, TaskID);
                TaskIDtoTask[TaskID].Continue();
            }
        }

        /// <summary>
        /// Returns the engine's result object after the ownership check. It does not require the
        /// task to be complete.
        /// </summary>
        public void GetResult(Guid SessionID, Guid TaskID, out Result TaskResult)
        {
            lock (ActiveTasks)
            {
                TaskResult = new Result();
                AssertSessionTask(SessionID, TaskID);
                ProtocolTask task = TaskIDtoTask[TaskID];
                TaskResult = task.Engine.Result;

                // The workspace may have changed after the snapshot was taken because
                // the user may have restarted the protocol.
                if (null != task.Engine.Protocol.MetaData.Snapshot)
                {
                    TaskResult.Protocol = task.Engine.Protocol.MetaData.Snapshot;
                }
            }
        }
        /// <summary>
        /// Waits briefly for the task to complete, then removes it from ActiveTasks and from both
        /// maps. After that, later calls with this task ID fail the session check.
        /// </summary>
        public void Remove(Guid SessionID, Guid TaskID)
        {
            lock (ActiveTasks)
            {
                Logger.DebugFormat("Removing task '{0}'", TaskID);

                AssertTaskInactive(SessionID, TaskID);
                ActiveTasks.Remove(TaskIDtoTask[TaskID]);
                lock (TaskIDtoSessionID) TaskIDtoSessionID.Remove(TaskID);
                TaskIDtoTask.Remove(TaskID);
            }
        }
        /// <summary>
        /// The session's task IDs are collected first and deleted in a second loop, because
        /// removing keys from TaskIDtoSessionID while enumerating them would throw. Every task that
        /// still has a task object is removed, whether or not it has finished.
        /// </summary>
        public void Remove(Guid SessionID)
        {
            Logger.DebugFormat("Removing session '{0}'", SessionID);

            lock (ActiveTasks)
            {
                List<Guid> taskIDs = new List<Guid>();

                int sessionTaskCount = 0;
                foreach (Guid taskID in TaskIDtoSessionID.Keys)
                {
                    if (TaskIDtoSessionID[taskID] == SessionID)
                    {
                        sessionTaskCount++;
                        ProtocolTask task;
                        if (TaskIDtoTask.TryGetValue(taskID, out task))
                        {
                            taskIDs.Add(taskID);
                        }
                    }
                }
                Logger.DebugFormat("Session owns {0} tasks, of which {1} are inactive", sessionTaskCount, taskIDs.Count);
                foreach (Guid taskID in taskIDs)
                {
                    ActiveTasks.Remove(TaskIDtoTask[taskID]);
                    lock (TaskIDtoSessionID) TaskIDtoSessionID.Remove(taskID);
                    TaskIDtoTask.Remove(taskID);
                }
            }
        }
    }
}
