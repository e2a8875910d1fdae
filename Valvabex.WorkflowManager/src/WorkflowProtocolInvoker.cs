/*
 * Runs one workflow protocol through the environment's protocol manager on a background task and
 * reports its lifecycle as workflow events. BeginInvoke marks the protocol as executing and starts
 * Invoke. Invoke calls OnInvoke (register, reset state, raise Execute) and OnInvokeExecute
 * (import, execute, wait for finalization), then, inside finally blocks, OnInvokeResult (retrieve,
 * store, export) and OnInvokeComplete (report 100%, remove the task, unregister, raise Complete).
 * Execution events arrive through the EventSubParser overrides, which set the finalization signal,
 * update progress or capture the exception that OnInvokeExecute rethrows. Abort, Pause and
 * Continue act on the active task ID, and an abort that arrives before that ID exists is held in a
 * flag guarded by the same lock. WorkflowProtocolInvokers passes each flow-control call on to all
 * the invokers it holds.
 */
using System;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using System.Collections.Concurrent;
using Valvabex.Generics;
using Valvabex.Generics.Exceptions;
using Valvabex.Generics.Extensions;
using Valvabex.Generics.Business;
using Valvabex.Generics.Business.Events;
using Valvabex.Results;
using Valvabex.StorageManager.Contracts;
using Valvabex.Protocols;
using Valvabex.WorkflowManager.Interfaces;

namespace Valvabex.WorkflowManager
{
    /// <summary>
    /// Exposes the timing, progress, identity and flow control of the protocol it is running: ID
    /// holds the manager's task ID once execution starts, and Name holds the protocol's name.
    /// </summary>
    public class WorkflowProtocolInvoker : EventSubParser, IWorkflowTime, IProgress, IIdentifiableName, IFlowControl
    {
        private readonly log4net.ILog m_Log = Log.Initialize();

        private readonly IWorkflowEnvironment m_Environment;
        private readonly IWorkflowEvents m_Events;

        /// <summary>
        /// Starts unsignalled and is reset in OnInvoke. ProtocolFinalized sets it only for the
        /// matching task ID, and OnInvokeExecute blocks on it; as an AutoResetEvent it unsets
        /// itself after releasing that one waiter.
        /// </summary>
        private readonly AutoResetEvent m_Finalized = new AutoResetEvent(false);
        private IWorkflowProtocol m_Invoked = null;

        /// <summary>
        /// Guid.Empty means no manager task. Execute writes the task ID straight into this field
        /// through its out argument, and OnInvokeComplete clears it. Abort, Pause, Continue and
        /// OnInvokeResult all branch on it.
        /// </summary>
        private Guid m_ActiveTaskID = Guid.Empty;
        internal Guid ActiveTaskID { get { return m_ActiveTaskID; } }

        private TimeStampedProgress m_Progress = null;
        private TimeStampedException m_Exception = null;
        /// <summary>
        /// Set by Abort while no task ID exists yet. BeginInvoke clears it, and OnInvokeExecute
        /// checks it before execution and again once the task ID is known.
        /// </summary>
        private bool m_AbortRequest = false;

        public WorkflowProtocolInvoker(IWorkflowEnvironment Environment, IWorkflowEvents Events)
        {
            m_Environment = Environment.NotNull("Environment");
            m_Events = Events.NotNull("Events");
        }

        /// <summary>
        /// Every reset, wait and set in this class goes through this property, so an override
        /// replaces the signal for all of them.
        /// </summary>
        protected virtual AutoResetEvent Finalized { get { return m_Finalized; } }

        /// <summary>
        /// The null and environment checks throw on the caller's thread before any task starts.
        /// Failures inside Invoke fault the returned task instead.
        /// </summary>
        public virtual Task BeginInvoke(IWorkflowProtocol ToRun)
        {
            lock (this)
            {
                ToRun.NotNull("Protocol");

                m_Environment.Validate();

                ToRun.Attributes = WorkflowNodeAttributes.IsExecuting;
                // Any abort queued before this call is discarded, so it cannot cancel the new run.
                m_AbortRequest = false;

                return Task.Factory.StartNew(delegate() { Invoke(ToRun); });
            }
        }

        /// <summary>
        /// OnInvokeResult runs even when start-up or execution fails, and OnInvokeComplete runs
        /// even when OnInvokeResult throws. An exception from the first two steps is logged and
        /// rethrown once both finally steps have finished.
        /// </summary>
        protected virtual void Invoke(IWorkflowProtocol Invoked)
        {
            try
            {
                OnInvoke(Invoked);
                OnInvokeExecute(Invoked);
            }
            catch (Exception exc)
            {
                m_Log.Error(exc);
                throw;
            }
            finally
            {
                try
                {
                    OnInvokeResult(Invoked);
                }
                finally
                {
                    OnInvokeComplete(Invoked);
                }
            }

        }

        protected virtual void OnInvoke(IWorkflowProtocol Invoked)
        {
            try
            {
                Invoked.NotNull("Protocol");

                m_Log.DebugFormat("OnInvoke: '{0}'", Invoked.Name);

                // If the protocol is already present in Executing, TryAdd returns false and the
                // existing entry stays.
                m_Environment.Executing.TryAdd(Invoked, this);

                // Clears any signal left over from an earlier run; otherwise the wait in
                // OnInvokeExecute could return at once.
                Finalized.Reset();
                m_Invoked = Invoked;

                // Uses the protocol's estimated time when its metadata and execution section both
                // exist, and zero otherwise.
                Duration = ((Invoked.Protocol.MetaData != null) && (Invoked.Protocol.MetaData.Execution != null)) ? Invoked.Protocol.MetaData.Execution.EstimatedTime : TimeSpan.FromSeconds(0);
                PercentageComplete = 0;
                ID = Guid.Empty;
                Name = Invoked.Name;

                m_Exception = null;
                m_Progress = new TimeStampedProgress(Int32.MaxValue, 0);
                m_Progress.StartedAt = DateTime.Now;
                m_Progress.EndingIn = Duration;
                m_Progress.PercentageComplete = 0;

                m_Events.Raise(WorkflowEventType.Execute, Invoked, new TimeStampedMessage(String.Format("Protocol '{0}' Executing", Invoked.Name)));

                Invoked.Initialize();
            }
            catch (Exception exc)
            {
                m_Log.Error(exc);
                throw;
            }
        }

        protected virtual void OnInvokeExecute(IWorkflowProtocol Invoked)
        {
            try
            {
                Invoked.NotNull("Protocol");

                // An abort queued before start raises OperationCanceledException. The catch below
                // then marks the protocol as an error, just like an execution failure.
                if (m_AbortRequest) throw new OperationCanceledException("Abort requested");

                m_Log.DebugFormat("OnInvokeExecute: '{0}'", Invoked.Name);

                // Routes execution events to the overrides below, which drive the finalization
                // signal, progress and the captured exception.
                m_Environment.ProtocolManager.Events.EventLog.Subscribe(ProtocolEvents.Execution, this);

                // ensure product is on the local machine
                var localized = Invoked.Import(m_Environment);
                m_Environment.ProtocolManager.Execute(localized.Protocol as Protocol, out m_ActiveTaskID);

                ID = m_ActiveTaskID;
                // Closes a gap: Abort may have run under this lock after Execute started but
                // before it wrote the task ID, so Abort queued the flag. This check forwards that
                // queued abort to the manager.
                lock (this)
                {
                    if (m_AbortRequest) m_Environment.ProtocolManager.Abort(m_ActiveTaskID);
                }
                // Blocks with no time limit until ProtocolFinalized signals this task's ID.
                Finalized.WaitOne().IsTimeOut(m_Events, Invoked, new TimeStampedMessage(String.Format("Protocol '{0}' Timed Out", Invoked.Name)), null);

                m_Environment.ProtocolManager.Events.EventLog.Unsubscribe(ProtocolEvents.Execution, this);

                // An exception reported through ProtocolException surfaces here, after
                // finalization.
                if (m_Exception != null)
                {
                    m_Log.Error(m_Exception.FullMessage);
                    throw m_Exception.ToException(true);
                }
            }
            catch (Exception exc)
            {
                // With ConsumeExceptions set, the failure is only logged and marked on the
                // protocol. No Error event is raised, and Invoke goes on to result handling as if
                // execution had succeeded.
                Invoked.Attributes = WorkflowNodeAttributes.IsError;

                m_Log.Error(exc);
                if (!Invoked.ProtocolAttributes.HasFlag(WorkflowProtocolAttributes.ConsumeExceptions))
                {
                    m_Events.Raise(WorkflowEventType.Error, Invoked, new TimeStampedException(exc));
                    throw;
                }
            }
        }

        /// <summary>
        /// Runs on its own task. result is null when retrieval failed, so the AutoStore branch
        /// throws there. With AutoStore set, a non-blank ResultName renames the result and
        /// ResultContextID becomes the stored item's parent.
        /// </summary>
        private void OnInvokeResultStoreExport(IWorkflowProtocol Invoked, Result result)
        {
            if (Invoked.ProtocolAttributes.HasFlag(WorkflowProtocolAttributes.AutoStore))
            {
                result.NotNull("Result");

                if (!String.IsNullOrWhiteSpace(Invoked.WorkflowParameters.ResultName))
                {
                    result.Name = Invoked.WorkflowParameters.ResultName;
                }

                m_Environment.StorageManager.Store(new StoredItem(result) { ParentID = Invoked.WorkflowParameters.ResultContextID });
            }

            if (Invoked.ProtocolAttributes.HasFlag(WorkflowProtocolAttributes.AutoExport))
            {
                OnInvokeResultExport(Invoked, result);
            }
        }

        protected virtual void OnInvokeResult(IWorkflowProtocol Invoked)
        {
            try
            {
                Invoked.NotNull("Protocol");

                m_Log.DebugFormat("OnInvokeResult: '{0}'", Invoked.Name);

                // No task ID means execution never started, for example after a queued abort or a
                // failed import, so there is nothing to retrieve.
                if (m_ActiveTaskID == Guid.Empty) return;

                // ensure we've got this result on the local machine
                var result = (Result)null;
                // A retrieval or export failure is only logged; result may then still be null when
                // it reaches store and export.
                try
                {
                    m_Environment.ProtocolManager.Retrieve(m_ActiveTaskID, out result);

                    var NameOverride = Invoked.WorkflowParameters.ResultID;
                    // A non-empty ResultID from the workflow parameters replaces the ID the
                    // manager gave the result.
                    if (NameOverride != Guid.Empty)
                    {
                        result.ID = NameOverride;
                    }

                    Invoked.Export(result.Metadata.Execution.ReturnedParameters, m_Environment);
                }
                catch (Exception exc)
                {
                    m_Log.Error(String.Format("Failed to retrieve result for task '{0}' : {1}", m_ActiveTaskID, exc.Message));
                }

                // always store/export
                // break these out into asynchronous tasks
                var LocalInvoked = Invoked;
                // With default options, Invoke's task from BeginInvoke is a parent that allows
                // attachment. So the task BeginInvoke returns completes only after store and
                // export finish, and their exceptions reach it.
                var Ignore = Task.Factory.StartNew(delegate () { OnInvokeResultStoreExport(LocalInvoked, result); }, TaskCreationOptions.AttachedToParent);
                // Without AsyncPostExecute, waits at most 60 seconds. A fault in store or export
                // throws here and is logged and rethrown below; a timeout leaves the work running.
                if (!Invoked.ProtocolAttributes.HasFlag(WorkflowProtocolAttributes.AsyncPostExecute)) Ignore.Wait(TimeSpan.FromSeconds(60));
            }
            catch (Exception exc)
            {
                m_Log.Error(exc);
                throw;
            }

        }

        /// <summary>
        /// Exports the result through the session product and exporter, then optionally writes it
        /// to ExportPath and stores it under ExportContextID. Each of those two targets logs its
        /// own failure without stopping the other.
        /// </summary>
        protected virtual void OnInvokeResultExport(IWorkflowProtocol Invoked, IResult Result)
        {
            ExportData exported = null;

            try
            {
                Invoked.NotNull("Protocol");

                m_Log.DebugFormat("OnInvokeResultExport: '{0}'", Invoked.Name);

                if (!Invoked.ProtocolAttributes.HasFlag(WorkflowProtocolAttributes.AutoExport)) return;

                var ExporterID = Invoked.WorkflowParameters.ExporterID;
                ExporterID.NotEmptyGuid("ExporterID");

                var SessionProduct = m_Environment.ProtocolManager.SessionProduct as Valvabex.Products.Product;
                SessionProduct.NotNull("SessionProduct");

                exported = m_Environment.ResultManager.Export(SessionProduct, ExporterID, StoredItem.GetTypeID(typeof(Result)), Result.ID, null);

                if (!String.IsNullOrWhiteSpace(Invoked.WorkflowParameters.ExportPath))
                {
                    var filename = String.Empty;

                    try
                    {
                        // The file name comes from the export's name, made filename-safe, inside
                        // ExportPath. An existing file of that name is overwritten.
                        filename = Path.Combine(Invoked.WorkflowParameters.ExportPath, exported.Name.ToSafeFilename());
                        File.WriteAllBytes(filename, exported.Data);
                    }
                    catch (Exception exc)
                    {
                        m_Log.ErrorFormat("Failed store to '{0}' : {1}", filename, exc.Message);
                    }
                }

                if (Invoked.WorkflowParameters.ExportContextID != Guid.Empty)
                {
                    try
                    {
                        var Stored = new StoredItem(exported);
                        // The ID is derived from the stored item's type and the protocol's ID. The
                        // name appends the local time as a string.
                        Stored.ID = GuidFactory.Rehash(Stored.GetType(), Invoked.ID);
                        Stored.Name = Invoked.Name + "_" + DateTime.Now.ToString();
                        Stored.ParentID = Invoked.WorkflowParameters.ExportContextID;

                        m_Environment.StorageManager.Store(Stored);
                    }
                    catch (Exception exc)
                    {
                        m_Log.ErrorFormat("Failed to export '{0}' : {1}", Invoked.Name, exc.Message);
                    }
                }
            }
            catch (Exception exc)
            {
                m_Log.Error(exc);
                throw;
            }
            finally
            {
                // Processed is raised whenever export produced data, even if a later step threw.
                if (exported != null)
                {
                    m_Events.Raise(WorkflowEventType.Processed, Invoked, new TimeStampedMessage(String.Format("Protocol '{0}' Processed", Invoked.Name)), exported);
                }
            }
        }

        protected virtual void OnInvokeComplete(IWorkflowProtocol Invoked)
        {
            try
            {
                Invoked.NotNull("Protocol");

                m_Log.DebugFormat("OnInvokeComplete: '{0}'", Invoked.Name);

                if (m_ActiveTaskID != Guid.Empty)
                {
                    // Copies Duration before ProtocolProgress below recomputes it. The protocol
                    // therefore gets the elapsed time from the last progress event, or the
                    // estimate if no event arrived.
                    Invoked.Duration = Duration;

                    // if the invoked implements Protocol
                    if (Invoked is WorkflowProtocol)
                    {
                        (Invoked as WorkflowProtocol).PercentageComplete = 100;
                    }

                    m_Progress.PercentageComplete = 100;
                    ProtocolProgress(m_Progress);

                    // Removes the task and then clears the ID, so later Pause and Continue calls
                    // report nothing running and Abort queues a request instead.
                    m_Environment.ProtocolManager.Remove(m_ActiveTaskID);
                    m_ActiveTaskID = Guid.Empty;

                    m_Log.DebugFormat("Protocol '{0}' invoked", Invoked.Name);
                }
            }
            catch (Exception exc)
            {
                m_Log.Error(exc);
                throw;
            }
            finally
            {
                WorkflowProtocolInvoker deleteme;
                m_Environment.Executing.TryRemove(Invoked, out deleteme);

                // An error mark survives; any other state becomes IsComplete. Complete is raised
                // in either case.
                Invoked.Attributes = Invoked.Attributes.HasFlag(WorkflowNodeAttributes.IsError) ? WorkflowNodeAttributes.IsError : WorkflowNodeAttributes.IsComplete;
                m_Events.Raise(WorkflowEventType.Complete, Invoked, new TimeStampedMessage(String.Format("Protocol '{0}' Execution Complete", Invoked.Name)));
            }
        }

        protected override void ProtocolFinalized(Guid TaskID)
        {
            // Finalization events for other task IDs are ignored.
            if (TaskID == m_ActiveTaskID) Finalized.Set();
        }

        protected override void ProtocolProgress(TimeStampedProgress progress)
        {
            m_Progress = progress;
            PercentageComplete = m_Progress.PercentageComplete;
            // Duration becomes the elapsed time since the run started: a progress event 30 seconds
            // after StartedAt gives 30 s.
            Duration = (DateTime.Now - m_Progress.StartedAt);
            m_Events.Raise(WorkflowEventType.Progress, m_Invoked, progress);
        }

        protected override void ProtocolData(TimeStampedParameters data)
        {
            // The payload must be a ParameterList-typed TimeStampedParameters; anything else
            // throws InvalidCastException here.
            m_Events.Raise(WorkflowEventType.Progress, m_Invoked, data, ((TimeStampedParameters<ParameterList>)data).Parameters);
        }

        protected override void ProtocolException(TimeStampedException exc)
        {
            // Only recorded; the last exception received is the one OnInvokeExecute throws after
            // the wait.
            m_Exception = exc;
        }

        protected override void ProtocolMessage(String message)
        {
            m_Events.Raise(WorkflowEventType.Progress, m_Invoked, new TimeStampedMessage(message));
        }

        #region IWorkflowTime

        public TimeSpan Duration
        { get; set; }

        #endregion

        #region IProgress

        public int PercentageComplete
        { get; internal set; }

        #endregion

        #region IIdentifiableName

        public Guid ID
        { get; internal set; }

        public String Name
        { get; internal set; }

        #endregion

        #region IFlowControl

        public void Abort()
        {
            try
            {

                lock (this)
                {
                    // This test shares its lock with BeginInvoke and with the check after Execute,
                    // so a request is either queued or sent to the manager, not lost in between.
                    if (m_ActiveTaskID == Guid.Empty)
                    {
                        m_Log.Debug("Queuing abort request");
                        m_AbortRequest = true;
                    }
                    else
                    {
                        m_Log.DebugFormat("Aborting active task '{0}'", Name);
                        m_Environment.ProtocolManager.Abort(m_ActiveTaskID);
                    }
                }

            }
            catch (Exception exc)
            {
                m_Log.Error(exc);
                throw;
            }
        }

        public virtual void Continue()
        {
            try
            {

                // Continue and both Pause overloads read the task ID without taking the lock.
                if (m_ActiveTaskID == Guid.Empty)
                {
                    m_Log.Debug("Resume request invalid, nothing is running");
                }
                else
                {
                    m_Log.DebugFormat("Resuming active task '{0}'", Name);
                    m_Environment.ProtocolManager.Continue(m_ActiveTaskID);
                }

            }
            catch (Exception exc)
            {
                m_Log.Error(exc);
                throw;
            }
        }

        public event FlowControlHandler OnPaused;

        public virtual void Pause()
        {
            try
            {

                if (m_ActiveTaskID == Guid.Empty)
                {
                    m_Log.Debug("Pause request invalid, nothing is running");
                }
                else
                {
                    m_Log.DebugFormat("Pausing active task '{0}'", Name);
                    m_Environment.ProtocolManager.Pause(m_ActiveTaskID);
                }

                // OnPaused fires with a null argument even when nothing was running.
                if (OnPaused != null) OnPaused(null);

            }
            catch (Exception exc)
            {
                m_Log.Error(exc);
                throw;
            }
        }
        
        public virtual void Pause(int MSec)
        {
            try
            {

                if (m_ActiveTaskID == Guid.Empty)
                {
                    m_Log.Debug("Pause request invalid, nothing is running");
                }
                else
                {
                    m_Log.DebugFormat("Pausing active task '{0}'", Name);
                    m_Environment.ProtocolManager.Pause(m_ActiveTaskID, TimeSpan.FromMilliseconds(MSec));
                }

                if (OnPaused != null) OnPaused(null);

            }
            catch (Exception exc)
            {
                m_Log.Error(exc);
                throw;
            }
        }


        #endregion
    }

    /// <summary>
    /// Maps protocols to their invokers and applies each flow-control call to every invoker in
    /// Values. ConcurrentDictionary.Values is a snapshot, and an exception from one invoker stops
    /// the loop for the rest.
    /// </summary>
    public class WorkflowProtocolInvokers : ConcurrentDictionary<IWorkflowProtocol, WorkflowProtocolInvoker>, IFlowControl
    {
        public virtual void Abort()
        {
            foreach (var invoker in Values)
            {
                invoker.Abort();
            }
        }

        public virtual void Continue()
        {
            foreach (var invoker in Values)
            {
                invoker.Continue();
            }
        }

        public event FlowControlHandler OnPaused;

        public virtual void Pause()
        {
            foreach (var invoker in Values)
            {
                invoker.Pause();
            }

            // Fires after each invoker has already raised its own OnPaused.
            if (OnPaused != null) OnPaused(null);
        }

        public virtual void Pause(int MSec)
        {
            foreach (var invoker in Values)
            {
                invoker.Pause(MSec);
            }

            if (OnPaused != null) OnPaused(null);
        }
    }
}
