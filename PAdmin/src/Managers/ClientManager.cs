/*
 * Wraps one Client connection for the command-line tool and exposes session, task and device
 * operations. It also turns asynchronous completion events into blocking waits. Each wait runs on
 * a background thread that registers its own handle in listeners, activates the shared
 * EventListener and blocks on a completion event; WaitForListeners later joins all of these
 * threads. Task completion reaches taskCompleted through the listener, and session termination
 * reaches sessionTerminated through the client's OnSessionTermination event. Because Disconnect
 * joins every outstanding wait first, a pending session wait keeps the process running until the
 * session ends.
 */
using Valvabex.Generics;
using Valvabex.Generics.Business;
using Valvabex.Metadata;
using Valvabex.Products;
using Valvabex.Protocols;
using Valvabex.ProtocolManager;
using Valvabex.Results;
using Valvabex.Sessions;
using Valvabex.Utilities.Common;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Protocol = Valvabex.Protocols.Protocol;
using Result = Valvabex.Results.Result;


namespace Valvabex.Utilities.PAdmin.Managers
{
    internal class ClientManager
    {
        #region Private Members
        private readonly Client client;
        private readonly EventListener listener;

        /// <summary>
        /// Set by the listener when the tracked task finalizes, and reset at the start of every
        /// ExecuteProtocol call.
        /// </summary>
        private readonly ManualResetEvent taskCompleted = new ManualResetEvent(false);
        private readonly ManualResetEvent sessionTerminated = new ManualResetEvent(false);
        /// <summary>
        /// Holds one handle per wait thread, set when that thread finishes. The list is guarded by
        /// locking on itself because wait threads add to it.
        /// </summary>
        private readonly List<ManualResetEvent> listeners = new List<ManualResetEvent>();
        #endregion

        #region Internal Properties
        internal IProduct Product { get { return this.client.SessionProduct; } }

        internal SessionManager Sessions { get; private set; }
        internal TaskManager Tasks { get; private set; }
        #endregion

        #region Constructors
        internal ClientManager(bool listen, bool verbose)
        {
            this.client = new Client();
                        
            // Create events
            client.Events.OnDeviceDisconnected += new ClientEventHandler(ClientEvents_OnDeviceDisconnected);
            client.Events.OnIdleTaskComplete += ClientEvents_OnIdleTaskcomplete;
            client.Events.OnSessionTermination += ClientEvents_OnSessionTermination;

            // Setup child managers
            this.Sessions = new SessionManager(this.client);
            this.Tasks = new TaskManager(this.client);

            // The listener starts active only when -listen was given; wait threads switch it on
            // and off later.
            this.listener = new EventListener(verbose) { Active = listen };
        } // ClientManager()
        #endregion


        #region Internal Methods
        internal void Disconnect()
        {
            // Blocks until every wait thread has been released, including a session wait started
            // by WaitForSession.
            this.WaitForListeners();

            // Close the client            
            client?.Disconnect();
        } // Disconnect()

        internal IParameters DeviceReport()
        {
            // Get the report
            IParameters report = client.GetDiscoveryReport();
            
            return report;
        } // DeviceReport()

        internal Valvabex.ProtocolManager.Contracts.DeviceList EnumerateDevices()
        {
            return client.EnumerateDevices();
        } // EnumerateDevices()

        internal Guid ExecuteProtocol(Protocol protocol, bool synchronous)
        {
            Validations.NotNull(protocol, "Invalid protocol for execution");

            // Reset before the wait thread starts so that a signal left over from an earlier task
            // cannot release it at once.
            this.taskCompleted.Reset();

            // Start listening if we are in synchronous mode
            if (synchronous)
                this.WaitUntilComplete(this.taskCompleted);

            LogManager.DebugConsole(LogManager.Log, String.Format("Queued protocol '{0}' for execution", protocol.Name));
            Guid task_id = Guid.Empty;
            try
            {
                client.Execute(protocol, out task_id);
            }
            catch
            {
                // A refused task never completes: release the waiting thread
                this.taskCompleted.Set();
                throw;
            }

            // Set the task id
            listener.TaskID = task_id;

            // If we are synchronous, then we will join the listener here
            if (synchronous)
            {
                // A completion that arrived before the id was set went unmatched: ask whether the task is complete
                Valvabex.ProtocolManager.Contracts.TaskList tasks;
                // Each entry's key is cast to TaskID and its value to TaskInfo. A matching entry
                // marked Complete sets the event the wait thread is blocked on.
                client.EnumerateTasks(out tasks);
                if (tasks.Any(t => (t.Key as Valvabex.ProtocolManager.Contracts.TaskID).ID == task_id && (t.Value as Valvabex.ProtocolManager.Contracts.TaskInfo).Complete))
                    this.taskCompleted.Set();
                // Joins the wait thread, so a synchronous call returns only after the task has
                // completed or Execute has failed.
                this.WaitForListeners();
                LogManager.DebugConsole(LogManager.Log, String.Format("Protocol '{1}' execution complete, Task ID is '{0}'", task_id, protocol.Name));
            }
            else
                LogManager.DebugConsole(LogManager.Log, String.Format("Task ID '{0}' is queued to execute protocol '{1}'", task_id, protocol.Name));

            // Return the id
            return task_id;

        } // ExecuteProtocol()

        internal void Listen(EventType type)
        {
            Validations.NotNull(listener, "Invalid event listener");

            // Re-arms the session wait before subscribing, so a later WaitForSession blocks until
            // the next termination.
            this.sessionTerminated.Reset();
            // The type argument is a flag combination; ParseSessionCommands passes several event
            // types at once.
            client.Events.EventLog.Subscribe(type, this.listener);

        } // Listen()

        internal void Refresh()
        {
            client.RefreshDiscovery();
            LogManager.DebugConsole(LogManager.Log, "Refreshed devices");
        } // Refresh()

        internal Result RetrieveResult(Guid id)
        {
            Result result = null;
            client.Retrieve(id, out result);

            return result;
        } // RetrieveResult()

        internal void SetCurrentTask(String name)
        {
            // Resolves a name to its Guid through TaskManager so that the listener matches
            // completion events for that task.
            listener.TaskID = Tasks.GetID(name);
        } // SetCurrentTask()
        #endregion


        #region Private Methods
        private void WaitForListeners()
        {
            lock (listeners)
            {
                if( listeners.Count > 0 )
                {
                    // The list is cleared after the join so the next join covers only newer waits.
                    // The lock is held during WaitAll, so a wait thread trying to register at that
                    // moment blocks until the join ends.
                    WaitHandle[] handles = this.listeners.ToArray();
                    WaitHandle.WaitAll(handles);
                    listeners.Clear();
                }
            }
        }

        internal void WaitForSession()
        {
            // Returns as soon as the wait thread is running; the actual blocking happens later in
            // Disconnect, through WaitForListeners.
            this.WaitUntilComplete(this.sessionTerminated);
        }

        private void WaitUntilComplete(ManualResetEvent complete_event)
        {
            // Tells the caller that the thread has registered its handle and activated the
            // listener before any event it should catch can arrive.
            ManualResetEvent running_event = new ManualResetEvent(false);

            Thread t = new Thread( new ParameterizedThreadStart(
              (Object o)=>
              {
                  ManualResetEvent thread_event = new ManualResetEvent(false);

                  lock (this.listeners)
                      this.listeners.Add(thread_event);

                  // Setup and wait
                  this.listener.Active = true;
                  // Only one TaskCompleteEvent is held at a time, so a later task wait replaces
                  // the event of an earlier one. A session wait does not take it.
                  if (complete_event != this.sessionTerminated)
                      listener.TaskCompleteEvent = complete_event;
                  running_event.Set();

                  // Listening
                  complete_event.WaitOne();

                  // When done, release
                  this.listener.Active = false;
                  // Setting this handle is what lets WaitForListeners return for this wait.
                  thread_event.Set();
              } ));
            t.Name = "Listener Thread" + t.ManagedThreadId;
            // A background thread does not keep the process alive if the main thread exits.
            t.IsBackground = true;
            t.Start();

            // Wait till we are setup to exit
            running_event.WaitOne(TimeSpan.FromSeconds(30));
        }
        #endregion

        #region Event Handlers
        private void ClientEvents_OnDeviceDisconnected(Valvabex.ProtocolManager.Contracts.IProtocolManagerPublic PClient, ITimeStamped Request, Object Data = null)
        {
            Client client = PClient as Client;

            LogManager.DebugConsole(LogManager.Log, "Device disconnected");
            // Terminates the session of the client that raised the event, then publishes an
            // aborted ProtocolState event so that subscribed listeners report it.
            client.Terminate(client.SessionID);
            LogManager.DebugConsole(LogManager.Log, "Session terminated");

            client.Events.EventLog.Publish("pAdmin", new Event(EventType.ProtocolState, WorkflowStatus.Complete, new TimeStampedMessage("Aborted")));
        }

        private void ClientEvents_OnIdleTaskcomplete(Valvabex.ProtocolManager.Contracts.IProtocolManagerPublic PClient, ITimeStamped Request, Object Data = null)
        {
            // Logs only while a wait is in progress or -listen was set, and only in verbose mode.
            if (this.listener.Active)
            {
                // Logging
                if (this.listener.Verbose)
                {
                    LogManager.DebugConsole(LogManager.Log, String.Format("Idle Task: {0}", Request.ToString(), "e "), "  ", ConsoleColor.DarkGray);
                }
            }
        }

        private void ClientEvents_OnSessionTermination(Valvabex.ProtocolManager.Contracts.IProtocolManagerPublic PClient, ITimeStamped Request, Object Data = null)
        {
            LogManager.DebugConsole(LogManager.Log, "Session terminating");
            // Releases the session wait thread, which in turn lets Disconnect return.
            this.sessionTerminated.Set();
        }
        #endregion

    }
}
