/*
 * Acts as a hub that maps each workflow event type to a combined handler delegate and to an
 * AutoResetEvent. Raise invokes the handlers for a type and then signals that type's trigger.
 * WaitOne lets a thread block until the next signal. Register and Unregister edit the delegate
 * table under a lock.
 */
using System;
using System.Collections.Generic;
using System.Threading;

using log4net;

using Valvabex.Generics;
using Valvabex.WorkflowManager.Interfaces;

namespace Valvabex.WorkflowManager
{
    public class WorkflowEvents : IWorkflowEvents
    {
        private ILog m_Logger = Log.Initialize();

        // Declare the events
        //
        private event WorkflowEvent
            OnWorkflowError;

        private event WorkflowEvent
            OnWorkflowTimeout;

        private event WorkflowEvent
            OnWorkflowComplete;

        private event WorkflowEvent
            OnWorkflowExecute;

        private event WorkflowEvent
            OnWorkflowProgress;

        private event WorkflowEvent
            OnWorkflowProcessed;

        //
        // Registry for event triggers 
        protected Dictionary<WorkflowEventType, AutoResetEvent> Triggers = new Dictionary<WorkflowEventType, AutoResetEvent>();

        /// <summary>
        /// Both tables are keyed by the six event types added in the constructor. The indexer reads
        /// and writes Registry, not the private events.
        /// </summary>
        protected Dictionary<WorkflowEventType, WorkflowEvent> Registry = new Dictionary<WorkflowEventType, WorkflowEvent>();

        public WorkflowEvents()
        {
            // The private events are still null here, so every entry starts empty until Register
            // adds handlers.
            Registry.Add(WorkflowEventType.Error, OnWorkflowError);
            Registry.Add(WorkflowEventType.Timeout, OnWorkflowTimeout);
            Registry.Add(WorkflowEventType.Complete, OnWorkflowComplete);
            Registry.Add(WorkflowEventType.Execute, OnWorkflowExecute);
            Registry.Add(WorkflowEventType.Progress, OnWorkflowProgress);
            Registry.Add(WorkflowEventType.Processed, OnWorkflowProcessed);
            //
            Triggers.Add(WorkflowEventType.Error, new AutoResetEvent(false));
            Triggers.Add(WorkflowEventType.Timeout, new AutoResetEvent(false));
            Triggers.Add(WorkflowEventType.Complete, new AutoResetEvent(false));
            Triggers.Add(WorkflowEventType.Execute, new AutoResetEvent(false));
            Triggers.Add(WorkflowEventType.Progress, new AutoResetEvent(false));
            Triggers.Add(WorkflowEventType.Processed, new AutoResetEvent(false));
        }

        // Violate the contract - allow derived class to access and raise events
        //
        public void Raise(WorkflowEventType Type, IWorkflowNode Source, ITimeStamped Request, Object Data = null)
        {
            // Handlers run in the caller's thread. If one throws, the handlers after it in the
            // invocation list are skipped. The exception is logged and not passed on.
            try
            {
                //
                if (this[Type] != null)
                    Registry[Type](Source, Request, Data);
            }
            catch (Exception Excp)
            {
                m_Logger.Error(Excp);
            }
            finally
            {
                // The trigger is set even when a handler threw, so waiters are released. An
                // AutoResetEvent set with no waiter stays signaled until the next WaitOne takes
                // it.
                Triggers[Type].Set();
            }
        }

        // Registry handling
        //
        public WorkflowEvent this[WorkflowEventType Type]
        {
            get
            {
                WorkflowEvent Catch;
                //
                if (Registry.TryGetValue(Type, out Catch))
                    return Catch;
                //
                return null;
            }

            set
            {
                Registry[Type] = value;
            }
        }

        // Register or remove
        //
        public void Register(WorkflowEventType Type, WorkflowEvent Delegate)
        {
            // The read, combine and write of the table entry happen under one lock, so concurrent
            // registrations do not lose each other.
            lock (this)
                this[Type] += Delegate;
        }

        public void Unregister(WorkflowEventType Type, WorkflowEvent Delegate)
        {
            lock (this)
                this[Type] -= Delegate;
        }

        // Wait for delegate to trigger
        //
        public Boolean WaitOne(WorkflowEventType Type, TimeSpan Timeout)
        {
            // This returns false without waiting for a type that has no trigger. Otherwise it
            // waits up to Timeout, and each signal releases one waiter.
            AutoResetEvent Catch;
            //
            return Triggers.TryGetValue(Type, out Catch)
                    ? Catch.WaitOne(Timeout)
                    : false;
        }

        //
        // These are ugly public methods, but they worked for me
        //
        public void Clear()
        {
            lock (this)
            {
                // Clearing removes all handlers but leaves the triggers, and any pending signal,
                // as they are.
                Registry[WorkflowEventType.Error] = null;
                Registry[WorkflowEventType.Timeout] = null;
                Registry[WorkflowEventType.Complete] = null;
                Registry[WorkflowEventType.Execute] = null;
                Registry[WorkflowEventType.Progress] = null;
                Registry[WorkflowEventType.Processed] = null;
            }
        }
    }
}
