namespace Valvabex.ClientCore
{
    using System;
    using System.ComponentModel;
    using System.Linq;
    using System.Threading;
    using log4net;
    using Valvabex.Generics;
    using Valvabex.Generics.Business;
    using Valvabex.Generics.Business.DataAcquisition;
    using Valvabex.Generics.Exceptions;
    using Valvabex.Generics.Extensions;
    using Valvabex.ProtocolManager;
    using Valvabex.ProtocolManager.Contracts;
    using Valvabex.Protocols;
    using Valvabex.Results;
    using Valvabex.Security;

    /// <summary>
    /// Represents the callback given to <see cref="ProtocolRunner"/> for responding to run paused event
    /// </summary>
    /// <param name="messages">The diagnostic messages.</param>
    public delegate void RunPausedRequestInfo(string[] messages);

    /// <summary>
    /// Provides protocol execution for use of command line, scripting and UI
    /// </summary>
    public class ProtocolRunner : EventSub
    {
        /// <summary>
        /// The protocol
        /// </summary>
        private readonly Protocol m_protocol;
        /// <summary>
        /// The session identifier
        /// </summary>
        private readonly Guid m_sessionID;
        /// <summary>
        /// The synchronization context
        /// </summary>
        private readonly SynchronizationContext m_syncContext;

        /// <summary>
        /// The interface to the PM
        /// </summary>
        private Client m_client;
        /// <summary>
        /// The task identifier
        /// </summary>
        private Guid m_taskID;
        /// <summary>
        /// The result of run
        /// </summary>
        private Result m_result;
        /// <summary>
        /// Indicates wheter that the user aborted the run
        /// </summary>
        private bool m_userAbort;

        /// <summary>
        /// The timeout in ms.        
        /// </summary>
        private readonly int m_timeoutInMs;
        /// <summary>
        /// The start time
        /// </summary>
        private DateTime m_startTimeUtc;
        /// <summary>
        /// The datetime last event received
        /// </summary>
        private DateTime m_datetimeLastEvent = DateTime.MinValue;
        private TimeSpan m_timeoutIdle = TimeSpan.FromSeconds(10);

        /// <summary>
        /// The finalized event
        /// </summary>
        private AutoResetEvent m_finalizedEvent;

        /// <summary>
        /// The logger
        /// </summary>
        private readonly ILog m_logger = Log.Initialize();

        /// <summary>
        /// Initializes a new instance of the <see cref="ProtocolRunner" /> class.
        /// </summary>
        /// <param name="sessionID">The session identifier.</param>
        /// <param name="protocol">The protocol.</param>
        /// <param name="syncContext">The synchronization context.</param>
        /// <param name="timeoutInMs">The timeout in ms.</param>
        /// <exception cref="System.ArgumentNullException">sessionID</exception>
        public ProtocolRunner(Guid sessionID, Protocol protocol, SynchronizationContext syncContext = null, int timeoutInMs = -1)
        {
            Validations.NotNull(protocol, nameof(protocol));

            m_protocol = protocol;
            m_sessionID = sessionID;
            m_timeoutInMs = timeoutInMs;
            // Events are posted to this context. Without an explicit one, the constructing
            // thread's context is used, so building on a worker thread with no context throws
            // below.
            m_syncContext = syncContext ?? SynchronizationContext.Current;
            Validations.NotNull(m_syncContext, "SynchronizationContext.Current is not set", true);

            Messages = new ParameterList();
            // Default texts come from the assembly resources; callers may override entries through
            // Messages before running.
            Messages.ImportDictionary(ResourceUtils.GetAllStringValuesIn(typeof(Properties.Resources)));
            // The default formatter shows only the exception message.
            FormatException = exception => exception.Message;
        }

        /// <summary>
        /// Occurs when [run started].
        /// </summary>
        public event EventHandler<EventArgs> RunStarted;
        /// <summary>
        /// Occurs when [run ended].
        /// </summary>
        public event EventHandler<RunEndedEventArgs> RunEnded;
        /// <summary>
        /// Occurs when [progress changed].
        /// </summary>
        public event EventHandler<RunProgressEventArgs> RunProgressChanged;
        /// <summary>
        /// Occurs when [message received].
        /// </summary>
        public event EventHandler<RunMessageEventArgs> RunMessageReceived;
        /// <summary>
        /// Occurs when [data received].
        /// </summary>
        public event EventHandler<RunDataReceivedEventArgs> RunDataReceived;
        /// <summary>
        /// Occurs when [run script status changed].
        /// </summary>
        public event EventHandler<RunScriptStatusEventArgs> RunScriptStatusChanged;
        /// <summary>
        /// Occurs when [RPC client created]. This needs to be subscribed before starting the run (execution)
        /// </summary>
        public event EventHandler<RpcClientEventArgs> RpcClientCreated;

        /// <summary>
        /// Gets or sets the RunPausedCallback.
        /// </summary>
        public RunPausedRequestInfo RunPausedCallback;
        
        /// <summary>
        /// Gets or sets <see cref="System.Exception"/> formatter.
        /// </summary>
        /// <value>
        /// The exception formatter.
        /// </value>
        public Func<Exception, string> FormatException { get; set; }

        /// <summary>
        /// Gets <see cref="IParameters">messages keys</see> that can be overriden by users
        /// </summary>
        /// <value>
        /// The messages.
        /// </value>
        public IParameters Messages { get; private set; }

        /// <summary>
        /// Runs protocol asynchronously.
        /// </summary>
        public void RunAsync()
        {
            // When the protocol declares an estimated time, progress comes from the local monitor,
            // and ProcessProgress ignores the script's progress events so the two sources do not
            // compete.
            if (m_protocol.MetaData.Execution.EstimatedTime != TimeSpan.Zero)
            {
                new ProtocolMonitorProgress(this, m_protocol)
                    .ProgressChanged += (sender, args) => RaiseProgressChangedEvent(args.Progress, args.TimeRemaining, args.TimeRemaining.ToCompactString());
            }
            // Returns at once; the outcome is reported only through RunEnded.
            ThreadPool.QueueUserWorkItem(DoWork);
        }

        /// <summary>
        /// Performs the work in another thread.
        /// </summary>
        /// <param name="state">The state.</param>
        private void DoWork(object state)
        {
            try
            {
                // Connect subscribes to events before Execute starts the task, so early events are
                // not missed.
                Connect();
                Execute();
                // Completed is raised only when Execute returns without throwing.
                RaiseRunEndedEvent(ProtocolRunStatus.Completed, m_result, null, null);
            }
            catch (OperationCanceledException e)
            {
                m_logger.Warn("Run stopped by user");
                RaiseRunEndedEvent(ProtocolRunStatus.Aborted, m_result, e.Message, e);
            }
            catch (TimeoutException e)
            {
                m_logger.Error("Run aborted due to protocol manager timeout");
                RaiseRunEndedEvent(ProtocolRunStatus.Aborted, m_result, e.Message, e);
            }
            catch (Exception e)
            {
                m_logger.Error("Run aborted due to error", e);
                RaiseRunEndedEvent(ProtocolRunStatus.Aborted, m_result, e.Message, e);
            }
            finally
            {
                // Runs after RunEnded has been posted. The post is asynchronous, so the handler
                // may run after the task state below has been reset.
                Disconnect();
            }
            
        }

        /// <summary>
        /// Connects this instance to the server
        /// </summary>
        private void Connect()
        {
            m_client = new Client();
            // Subscribing to RunScriptStatus routes the service's events to EventHandler.
            m_client.Events.EventLog.Subscribe(EventType.RunScriptStatus, this);
            // Must be wired before Connect so the RPC client created event is raised; callers must
            // subscribe to RpcClientCreated before RunAsync.
            m_client.Events.OnRPCInstance += Events_OnRPCInstance;
            m_client.Connect(m_sessionID);
        }

        private void Events_OnRPCInstance(IProtocolManagerPublic Client, ITimeStamped timeEvent, object rpcClient = null)
        {
            RaiseRpcClientCreatedEvent(rpcClient);
        }

        /// <summary>
        /// Determines whether the specified task ID is active.
        /// </summary>
        /// <returns></returns>
        private bool IsTaskActive()
        {
            TaskList tasks;
            m_client.EnumerateTasks(out tasks);
            // Only TaskID keys are compared; an unknown task counts as inactive.
            foreach (var task in tasks.Keys)
            {
                var taskID = task as TaskID;
                if (taskID != null && taskID.ID == m_taskID)
                {
                    return taskID.IsActive;
                }
            }
            return false;
        }

        /// <summary>
        /// Executies this instance
        /// </summary>
        private void Execute()
        {
            m_startTimeUtc = DateTime.UtcNow;
            // Created before Execute, so a Finalized event arriving at once can already set it.
            m_finalizedEvent = new AutoResetEvent(false);
            m_logger.InfoFormat("Executing protocol: {0} ", m_protocol.Name);
#pragma warning disable 618
            // Intentional. Our script framework cannot conform to interface upon protocol framework's resume.
            m_client.Execute(m_protocol, out m_taskID);
#pragma warning restore 618

            // Still check the task is running even if PM timeouts due to executing non-interruptible operation (for example uploading).
            m_logger.InfoFormat("Executing task ID: {0}", m_taskID);
            // When the task is already inactive, waiting is skipped and the result is read
            // directly.
            if (IsTaskActive())
            {
                // The idle clock starts now, so the first 10 second window counts from the run
                // start.
                m_datetimeLastEvent = DateTime.UtcNow;
                RaiseRunStartedEvent();
                var completed = false;

                // With default timeout, this method will not spur that timeout during waiting as designed
                var remainingTimeInMs = m_timeoutInMs != -1 ? m_timeoutInMs : TimeSpan.MaxValue.TotalMilliseconds;
                while (remainingTimeInMs > 0 && !completed)
                {
                    // Just waiting for the event will timeout no matter the protocol is ongoing
                    completed |= m_finalizedEvent.WaitOne(m_timeoutIdle);
                    // Each pass takes away a full interval even when the wait returned early.
                    remainingTimeInMs -= m_timeoutIdle.TotalMilliseconds;
                    var idleTime = DateTime.UtcNow - m_datetimeLastEvent;
                    // Events update m_datetimeLastEvent, so a quiet stretch longer than 10 seconds
                    // ends the wait once the task is no longer active, even when the overall limit has time left.
                    if (idleTime > m_timeoutIdle && !IsTaskActive())
                    {
                        m_logger.InfoFormat("No event received within {0}s. Time elapsed {1}", m_timeoutIdle.TotalSeconds, idleTime);
                        break;
                    }
                }

                m_logger.InfoFormat("Protocol execution done. Finalized signal {0} ", completed);
                if (!completed)
                {
                    // Reached on idle or overall timeout without Finalized; DoWork reports it as
                    // an abort.
                    throw new TimeoutException(Messages["TimeoutException"].AsString);
                }
            }

            // Retrieving the result that contains exception thrown irrespective of whether this class missed the finalized event
            if (m_taskID != Guid.Empty)
            {
                m_client.Retrieve(m_taskID, out m_result);
            }

            // If a user intentially aborted the run (like cancelling progress UI), rethrow
            if (m_userAbort)
            {
                throw new OperationCanceledException(Messages["AbortedByUserException"].AsString);
            }

            // Result contains exception that is thrown during non-interruptible operation like uploading.
            if (m_result != null && m_result.HasRunError())
            {
                // An error recorded in the result is rethrown, so DoWork reports it as an abort.
                var ex = m_result.Metadata.Execution.ThrownException.ToException(true);
                Validations.NotNull(ex, "Unable to extract exception information");
                var exceptionDetail = new ExceptionMetaData(ex);

                throw ex;
            }
        }

        /// <summary>
        /// Disconnects this instance from the server
        /// </summary>
        private void Disconnect()
        {
            m_logger.InfoFormat("Disconnecting Task ID : {0}", m_taskID);
            try
            {
                m_client.Events.OnRPCInstance -= Events_OnRPCInstance;
                m_client.Events.EventLog.Unsubscribe(EventType.RunScriptStatus, this);
            }
            catch (Exception ex)
            {
                m_logger.Error("Error unsubscribing from RPC and All events", ex);
            }
            
            try
            {
                // Removes the task from the service; the ID is empty if Execute never got one.
                if (Guid.Empty != m_taskID)
                    m_client.Remove(m_taskID);
            }
            catch (Exception ex)
            {
                m_logger.Error("Error removing task", ex);
            }

            try
            {
                m_client.Disconnect();
            }
            catch (Exception ex)
            {
                m_logger.Error("Error disconnecting client", ex);
            }

            // Clears the per-run state so the runner can be started again.
            m_taskID = Guid.Empty;
            m_result = null;
            m_userAbort = false;
        }

        /// <summary>
        /// Aborts asynchronously.
        /// </summary>
        /// <exception cref="System.Exception">Rethrows domain exception</exception>
        public void AbortAsync()
        {
            // Set before the abort call, so Execute reports cancellation even when the call fails.
            m_userAbort = true;
            try
            {
                var Manager = new Client();
                Manager.Connect(m_sessionID);
                Manager.Abort(m_taskID);
                Manager.Disconnect();
            }
            catch (Exception e)
            {
                // Wakes the waiting loop when the abort could not be delivered. This throws if no
                // run has started, since the event is created in Execute.
                m_finalizedEvent.Set();
                m_logger.Error( "Error while aborting", e );
                throw;
            }
        }

        /// <summary>
        /// Resumes with specified message.
        /// </summary>
        /// <param name="message">The message.</param>
        public void Resume(string message)
        {
            // Each call opens its own connection to the session and is independent of the run's
            // client.
            var Manager = new Client();
            Manager.Connect(m_sessionID);
            Manager.Message(m_taskID, message);
            Manager.Disconnect();
        }

        /// <summary>
        /// Continues a paused protocol.
        /// </summary>
        public void Continue()
        {
            var Manager = new Client();
            Manager.Connect(m_sessionID);
            Manager.Continue(m_taskID);
            Manager.Disconnect();
        }
        #region accessors
        /// <summary>
        /// Sets the raw data mode
        /// </summary>
        public bool IsRawDataMode { get; set; }
        #endregion

        #region overrides

        /// <summary>
        /// Handler to process the subscribed events.
        /// </summary>
        /// <param name="Sender">The sender.</param>
        /// <param name="type">The type.</param>
        /// <param name="payload">The payload.</param>
        protected override void EventHandler(object Sender, EventType type, Event payload)
        {
            // Events arrive on the client's thread and are posted to the sync context, so handlers
            // run on the caller's context.
            try
            {
                m_syncContext.Post(ProcessEvent, new object[] { type, payload });
            }
            finally
            {
                // In finally, so the idle timer is refreshed even when Post throws.
                m_datetimeLastEvent = DateTime.UtcNow;
            }
        }

        /// <summary>
        /// Processes the event.
        /// </summary>
        /// <param name="state">The state.</param>
        private void ProcessEvent(object state)
        {
            var parameters = (object[])state;
            var type = (EventType)parameters[0];
            var payload = (Event)parameters[1];
            m_logger.InfoFormat("Processing event {0} {1}", type, payload);
            // Event types not listed are ignored.
            switch (type)
            {
                case EventType.Status:
                    ProcessStatus(payload);
                    break;
                case EventType.Progress:
                    ProcessProgress(payload);
                    break;
                case EventType.Message:
                    ProcessMessage(payload);
                    break;
                case EventType.Data:
                    ProcessData(payload);
                    break;
            }
        }
        #endregion

        #region event raisers for UI

        /// <summary>
        /// Raises the run started event.
        /// </summary>
        private void RaiseRunStartedEvent()
        {
            var eventHandler = RunStarted;
            if (eventHandler == null)
            {
                return;
            }

            // Posted, so handlers run on the sync context and never on the worker thread.
            m_syncContext.Post(o => eventHandler(this, EventArgs.Empty), null);
        }

        /// <summary>
        /// Raises the run ended event.
        /// </summary>
        /// <param name="runStatus">The run status.</param>
        /// <param name="result">The result.</param>
        /// <param name="abortReason">The abort reason.</param>
        /// <param name="exception">The exception.</param>
        private void RaiseRunEndedEvent(ProtocolRunStatus runStatus, Result result, string abortReason, Exception exception)
        {
            var eventHandler = RunEnded;
            if (eventHandler == null)
            {
                return;
            }

            // Built on the worker thread from the start time recorded in Execute. Without a
            // result, Duration is zero and ResultID is empty.
            var runInfo = new ProtocolRunInfo
            {
                ProtocolDisplayName = m_protocol.DisplayName,
                Attributes = m_protocol.Attributes,
                Version = m_protocol.GetVersion(),
                UserID = new Identity().Name,
                RunDateTimeUtc = m_startTimeUtc,
                RunDateTimeUnspecified = DateTime.SpecifyKind(m_startTimeUtc.ToLocalTime(), DateTimeKind.Unspecified),
                Status = runStatus,
                Duration = (result == null) ? TimeSpan.Zero : result.Metadata.Execution.ActualTime,
                AbortReason = abortReason,
                ResultID = (result == null) ? Guid.Empty : result.ID,
            };

            var eventArgs = new RunEndedEventArgs(runInfo, result, exception);
            m_syncContext.Post(o => eventHandler(this, eventArgs), null); 
        }

        /// <summary>
        /// Raises the progress changed event.
        /// This is triggered via OnProgress event, raised by the script
        /// </summary>
        /// <param name="progress">The progress.</param>
        /// <param name="timeRemaining">The time remaining.</param>
        /// <param name="timeRemaningText">The time remaning text.</param>
        private void RaiseProgressChangedEvent(int progress, TimeSpan timeRemaining, string timeRemaningText)
        {
            var eventHandler = RunProgressChanged;
            if (eventHandler == null)
            {
                return;
            }
            var eventArgs = new RunProgressEventArgs(progress, timeRemaining, timeRemaningText);
            // Called directly: the caller is already either on the sync context or in the progress
            // monitor's callback.
            eventHandler(this, eventArgs);
        }

        /// <summary>
        /// Raises the message received event.
        /// This is triggered via OnMessage event, raised by the script
        /// </summary>
        /// <param name="message">The message.</param>
        private void RaiseMessageReceivedEvent(string message)
        {
            var eventHandler = RunMessageReceived;
            if (eventHandler == null)
            {
                return;
            }

            var eventArgs = new RunMessageEventArgs(message);
            eventHandler(this, eventArgs);
        }

        /// <summary>
        /// Raises the data received event.
        /// </summary>
        /// <param name="data">The data.</param>
        private void RaiseDataReceivedEvent(DataEventArgs data)
        {
            var eventHandler = RunDataReceived;
            if (eventHandler == null)
            {
                return;
            }

            var eventArgs = new RunDataReceivedEventArgs(data);
            eventHandler(this, eventArgs);
        }

        /// <summary>
        /// Raises the data received event.
        /// </summary>
        /// <param name="custom">The custom.</param>
        private void RaiseDataReceivedEvent(ITimeStamped custom)
        {
            var eventHandler = RunDataReceived;
            if (eventHandler == null)
            {
                return;
            }

            var eventArgs = new RunDataReceivedEventArgs(custom);
            eventHandler(this, eventArgs);
        }

        /// <summary>
        /// Raises the RPC client created event.
        /// </summary>
        /// <param name="rpcClient">The RPC client.</param>
        private void RaiseRpcClientCreatedEvent(object rpcClient)
        {
            var eventHandler = RpcClientCreated;
            if (eventHandler == null)
            {
                return;
            }
            var eventArgs = new RpcClientEventArgs(rpcClient);
            eventHandler(this, eventArgs);
        }
        #endregion

        #region event handlers of client events
        /// <summary>
        /// Processes the status event.
        /// </summary>
        /// <param name="payload">The payload.</param>
        private void ProcessStatus(Event payload)
        {
            var content = payload.Content;
            // Only Finalized for this run's task releases the waiting loop; events for other tasks
            // are ignored.
            if (payload.Status == WorkflowStatus.Finalized)
            {
                var taskID = ((TimeStampedParameters)content).Parameters["TaskID"]
                    .AsValueTypeOf<Guid>();
                if (m_taskID != Guid.Empty && m_taskID == taskID)
                {
                    m_finalizedEvent.Set();
                }
            }

            var eventHandler = RunScriptStatusChanged;
            if (eventHandler != null)
            {
                eventHandler(this, new RunScriptStatusEventArgs(payload.Status));
            }

            // The pause callback fires only for WorkflowControl events with parameters; the first
            // parameter holds the messages.
            if (payload.Source != "WorkflowControl")
                return;

            var timeStampedParameters = content as TimeStampedParameters;
            if (timeStampedParameters == null)
                return;

            var callback = this.RunPausedCallback;
            if (callback == null)
                return;

            var message = timeStampedParameters.Parameters.FirstOrDefault();
            // Throws when there are no parameters, since the default pair has a null value.
            var messages = message.Value.AsTypeOf<string[]>();
            callback(messages);

        }

        /// <summary>
        /// Processes the progress event.
        /// </summary>
        /// <param name="payload">The payload.</param>
        private void ProcessProgress(Event payload)
        {
            if (m_protocol.MetaData.Execution.EstimatedTime != TimeSpan.Zero)
            {
                return;
            }
            var progress = payload.Content as TimeStampedProgress;
            if (progress == null)
            {
                return;
            }
            RaiseProgressChangedEvent(progress.PercentageComplete, progress.EndingIn, progress.EndingInLabel);
        }

        /// <summary>
        /// Processes the message event.
        /// </summary>
        /// <param name="payload">The payload.</param>
        private void ProcessMessage(Event payload)
        {
            if (payload.Source != "ScriptEvents")
            {
                return;
            }

            var message = payload.Content as TimeStampedMessage;
            if (message == null)
            {
                return;
            }
            RaiseMessageReceivedEvent(message.Message);
        }

      
        /// <summary>
        /// Processes the data event.
        /// </summary>
        /// <param name="payload">The payload.</param>
        private void ProcessData(Event payload)
        {
            // Raw mode forwards every data payload, whatever its source or type.
            if (this.IsRawDataMode)
            {
                RaiseDataReceivedEvent(payload.Content);
                return;
            }
            // Otherwise only ScriptEvents data shaped as DataEventArgs is forwarded.
            if (payload.Source != "ScriptEvents")
            {
                return;
            }
            var data = payload.Content as DataEventArgs;
            if (data == null)
            {
                return;
            }
            RaiseDataReceivedEvent(data);
        }
        #endregion
    }

}
