using log4net;
using Valvabex.Communication;
using Valvabex.Generics;
using Valvabex.Generics.Business;
using Valvabex.Instruments;
using Valvabex.Metadata;
using Valvabex.Products;
using Valvabex.Results;
using Result = Valvabex.Results.Result;
using Valvabex.Scripting;
using Valvabex.Sessions;
using Valvabex.Generics.Threading;
using Valvabex.Generics.Extensions;
using System;
using System.Linq;
using System.Collections.Generic;
using System.Threading;

namespace Valvabex.Protocols
{
    /// <summary>
    /// A class representing an execution engine of a product.
    /// </summary>
    public class ProtocolEngine : ProtocolEngineBase, IProtocolEngine
    {
        /// <summary>
        /// The hash of the execution.
        /// </summary>
        private uint m_ProductCRC;

        /// <summary>
        /// True when the engine has been modified, false otherwise.
        /// </summary>
        private bool m_HasBeenModified;

        /// <summary>
        /// The script used during the engine's execution.
        /// </summary>
        private IScript m_Script;

        /// <summary>
        /// The result of the protocol execution.
        /// </summary>
        private Result m_Result;

        /// <summary>
        /// The events of the engine.
        /// </summary>
        private ProtocolEngineEvents m_Events;

        /// <summary>
        /// The dependencies that the engine uses.
        /// </summary>
        private ProtocolEngineDependencies m_Dependencies;

        /// <summary>
        /// The parallel tasks in execution by this engine.
        /// </summary>
        private ParallelTasks m_Tasks;

        /// <summary>
        /// Hidden
        /// </summary>
        private ProtocolEngine(IProtocol ToExecute, IProduct ForProduct, IProfiler Profiler, Communication.IChannel CommunicationChannel) : base(ToExecute, ForProduct, Profiler, CommunicationChannel)
        {
            // The script has to exist before the result, events and dependencies, since each of
            // them reads the script or its context. Dependencies come last because they use this
            // engine's script, events and instrument.
            try {
                // Creating the script also creates or binds the instrument proxy and stores it on
                // this engine.
                m_Script = ProtocolEngineFactory.GetProtocolScriptEngine(this);
                m_Script.NotNull("Script");

                m_Result = new Result(ToExecute, m_Script);
                m_Events = new ProtocolEngineEvents(m_Script.Context, m_Result);
                m_Tasks = new ParallelTasks();
                m_Dependencies = new ProtocolEngineDependencies(this);
            }
            catch (Exception ex) {
                Logger.ErrorFormat("Initialization failure - {0}", ex.Message);
                throw;
            }
        }

        /// <summary>
        /// Initializes a new instance of a ProtocolEngine.
        /// </summary>
        /// <param name="ForProduct"></param>
        /// <param name="ToExecute"></param>
        public ProtocolEngine(IProtocol ToExecute, IProduct ForProduct, IProfiler Profiler) : this(ToExecute, ForProduct, Profiler, null)
        {
        }

        /// <summary>
        /// Initializes a new instance of a ProtocolEngine.
        /// </summary>
        /// <param name="ToExecute"></param>
        /// <param name="ForSession"></param>
        /// <param name="Profiler"></param>
        public ProtocolEngine(IProtocol ToExecute, ISession ForSession, IProfiler Profiler) : this(ToExecute, ForSession.Properties.ManagedProduct, Profiler, ForSession.Properties.CommunicationChannel)
        {
            // Only this constructor sets Session. Engines built from a product alone have none, so
            // Execute records no audit entry for them.
            Session = ForSession;
        }

        /// <summary>
        /// Destructor
        /// </summary>
        ~ProtocolEngine()
        {
            Dispose();
        }

        /// <summary>
        /// Gets the script instance used in the engine with the protocol to execute.
        /// </summary>
        public IScript Script {
            get {
                return m_Script;
            }
        }

        /// <summary>
        /// Gets the configured events of this engine
        /// </summary>
        public ProtocolEngineEvents Events {
            get {
                return m_Events;
            }
        }

        /// <summary>
        /// The result of a protocol execution.
        /// </summary>
        public Result Result {
            get {
                // Validate throws if the script, task list or result is missing.
                this.Validate();

                return m_Result;
            }
        }

        /// <summary>
        /// Exceptions that might have beend thrown within the engine.
        /// </summary>
        public List<Exception> Exceptions {
            get {
                this.Validate();

                return m_Tasks.Errors;
            }
        }

        /// <summary>
        /// The unique identifier for this engine.
        /// </summary>
        public Guid ID {
            get {
                this.Validate();

                return Script.ID;
            }
        }

        /// <summary>
        /// Dispose any resources used by the engine.
        /// </summary>
        public void Dispose()
        {
        }

        /// <summary>
        /// Execute the protocol using the engine state.
        /// </summary>
        public virtual void Execute()
        {
            try
            {
                Logger.Debug("Executing protocol");

                // PreExecution must run before the task is queued. It may switch the run to
                // synchronous, and it takes the product checksum that the later comparison needs.
                this.PreExecution();                   
                this.QueueExecutionTask();

                // A synchronous queue call returns only after completion, so this sees the
                // finished run. An asynchronous task may still be running here.
                this.PostExecution();

                if (!this.Protocol.Attributes.HasFlag(ProtocolAttributes.DisableAuditTrail))
                {
                    DateTime Time = DateTime.Now;
                    // The run counts as failed if any logged event has Failure status. Details
                    // stays null unless the recorded exception is a TimeStampedException.
                    Event Failure = Result.Metadata.EventLog.FirstOrDefault(e => e.Status == WorkflowStatus.Failure);

                    string Protocol = base.Protocol.Name;
                    string Status = Failure == null? "Success" : "Failure";
                    string Details = (Result.Metadata.Execution.ThrownException as TimeStampedException)?.Message;                    
                    string ResultID = Result.ID.ToString();
                    bool HasReading = Result.DataReadingResults.Count != 0;

                    ProductRuntimeProperties.ExecutionAudit Entry = new ProductRuntimeProperties.ExecutionAudit(Protocol, Status, Details, ResultID, Time, HasReading);
                    // No entry is recorded when the engine has no session.
                    Session?.Properties.ManagedProduct.RuntimeProperties.AddExecutionAudit(Entry);
                }
            }
            catch (Exception ex)
            {                
                Logger.ErrorFormat("Execution Error - {0}", ex.Message);

                // A failure entry is written before rethrowing, so a failed run still leaves an
                // audit record when there is a session.
                string ResultID = Result.ID.ToString();
                    bool HasReading = Result.DataReadingResults.Count != 0;
                ProductRuntimeProperties.ExecutionAudit Entry = new ProductRuntimeProperties.ExecutionAudit(Protocol.Name, "Failure", ex.Message, ResultID, DateTime.Now, HasReading);
                Session?.Properties.ManagedProduct.RuntimeProperties.AddExecutionAudit(Entry);
                throw;
            }
            finally
            {
                // Only synchronous runs shut the instrument down here, because an asynchronous
                // task may still be running when Execute returns.
                if (Protocol.MetaData.Execution.Type == ExecutionType.Synchronious)
                {
                    if (Script.Context.Instrument is IInstrument)
                        (Script.Context.Instrument as IInstrument).Shutdown();
                }

                // OnComplete is set on success and on failure alike, so waiters are always
                // released.
                Result.OnComplete.Set();

                Thread.Yield();
            }
        }

        /// <summary>
        /// Perform actions before a protocol executes.
        /// </summary>
        public virtual void PreExecution()
        {
            Protocol.MetaData.Execution.Metrics.Register(Profiler);
            // An exclusive profiler forces synchronous execution. This happens before the check
            // below, so such runs never reach the asynchronous error.
            if (Profiler.IsExclusive && Protocol.MetaData.Execution.Type == ExecutionType.Asynchronious)
                Protocol.MetaData.Execution.Type = ExecutionType.Synchronious;

            if (!Protocol.Attributes.HasFlag(ProtocolAttributes.DisableModificationTest)) {
                if (Protocol.Attributes.HasFlag(ProtocolAttributes.ValidateProduct) || Protocol.Attributes.HasFlag(ProtocolAttributes.ExpectProductModification))
                {
                    // Comparing the checksums before and after a run needs the run to be finished
                    // by PostExecution, and only synchronous execution ensures that.
                    if (Protocol.MetaData.Execution.Type == ExecutionType.Asynchronious)
                        throw new NotImplementedException("Protocol require synchronious execution");

                    // This is a checksum of the product's XML serialization, and PostExecution
                    // recomputes it the same way.
                    m_ProductCRC = new CRC().Calculate(Serialization.ToXML(Product));
                }
            }

            if (CommunicationChannel != null) {
                // The channel ends its session on an exception only when none of the attribute
                // bits covered by this mask are set.
                CommunicationChannel.Parameters.Modify("ChannelTermSessionOnException", ((int)Protocol.Attributes & 0x86) == 0);
            }

            // This is reset on every run, and error messages from a previous run are cleared too.
            m_HasBeenModified = false;
            Product.RuntimeProperties.ClearErrorMessages();
        }

        /// <summary>
        /// Performs actions after a protocol execute.
        /// </summary>
        public virtual void PostExecution()
        {
            // Any task error marks the engine modified. The later checks run only while it is
            // still false.
            m_HasBeenModified |= Exceptions.Count > 0;

            // A step count that differs from the baseline counts as a modification.
            if (!m_HasBeenModified && !Protocol.Attributes.HasFlag(ProtocolAttributes.DisableModificationTest))
                m_HasBeenModified |= (Protocol.MetaData.Execution.Metrics.InProgress.StepCount != Protocol.MetaData.Execution.Metrics.Baseline.StepCount);

            if (!m_HasBeenModified) {
                if (Protocol.Attributes.HasFlag(ProtocolAttributes.ValidateProduct) || Protocol.Attributes.HasFlag(ProtocolAttributes.ExpectProductModification))
                {
                    // A non-zero value means PreExecution stored a checksum.
                    if (m_ProductCRC != 0)
                    {
                        uint CRC = new CRC().Calculate(Serialization.ToXML(Product));
                        m_HasBeenModified |= (CRC != m_ProductCRC);
                    }
                }
            }

            // This pairs with the Register call in PreExecution.
            Protocol.MetaData.Execution.Metrics.Unregister(Profiler);
            Logger.DebugFormat("Engine executed {0} steps over {1}", Profiler.Metrics.StepCount, Profiler.Metrics.RunningTime.ToCompactString(true));
        }

        /// <summary>
        /// Push an execution task onto the task queue.
        /// </summary>
        private void QueueExecutionTask()
        {
            ProtocolEngineTaskExecuter Executer = new ProtocolEngineTaskExecuter(this);
            m_Tasks.Add(Executer);

            // Required parameters are merged before the task runs, so the script sees them from
            // its start.
            Script.Context.Variables.Merge(Protocol.MetaData.Execution.RequiredParameters);

            Events.Publish(this, new Event(EventType.Script, WorkflowStatus.Setup, new TimeStampedMessage(string.Format("Queued task {0}", Executer.ID))));

            switch (Protocol.MetaData.Execution.Type)
            {
                case ExecutionType.Synchronious:
                    Logger.Debug("Synchronious execution elected");

                    // Blocks until the workflow notifications report Completed.
                    m_Tasks.Run(Script);
                    Events.WorkflowNotifications.WaitOne(WorkflowStatus.Completed);

                    break;
                case ExecutionType.Asynchronious:
                    Logger.Debug("Asynchronious execution elected");

                    // A zero timeout lets this call return without waiting for the script.
                    m_Tasks.Run(Script, TimeSpan.FromMilliseconds(0));
                    break;
            }
        }

        /// <summary>
        /// Triggers when execution pause request is issued.
        /// </summary>
        public event FlowControlHandler OnPaused;

        /// <summary>
        /// Pause the engine for the specified amount of time. To resume before the time expires, issue an IProtocolEngine.Continue.
        /// </summary>
        /// <param name="MSec">The amount of time to pause in ms.</param>
        public void Pause(Int32 MSec)
        {
            // All flow-control calls do nothing when the script has no control object. Dependency
            // scripts share this control, so pause, continue and abort reach them as well.
            if (Script == null || Script.Context == null || Script.Context.Control == null)
                return;

            Script.Context.Control.PauseRequest(MSec);
            if (OnPaused != null)
                OnPaused(MSec);
        }

        /// <summary>
        /// Pause the engine  indefinetly. Use IProtocolEngine.Continue to resume.
        /// </summary>
        public void Pause()
        {
            if (Script == null || Script.Context == null || Script.Context.Control == null)
                return;

            // Int32.MaxValue is used as the indefinite duration, and handlers receive null instead
            // of a time.
            Script.Context.Control.PauseRequest(Int32.MaxValue);
            if (OnPaused != null)
                OnPaused(null);
        }

        /// <summary>
        /// Abort the engine.
        /// </summary>
        public void Abort()
        {
            if (Script == null || Script.Context == null || Script.Context.Control == null)
                return;

            // Both the script's channel and its control are aborted; a missing channel is skipped.
            if (Script.Context.CommunicationChannel != null)
                Script.Context.CommunicationChannel.Abort();

            Script.Context.Control.Abort();
        }

        /// <summary>
        /// Continue execution where it has been paused.
        /// </summary>
        public void Continue()
        {
            if (Script == null || Script.Context == null || Script.Context.Control == null)
                return;

            Script.Context.Control.Continue();
        }

        /// <summary>
        /// Gets or sets the code for the engine. Replaces the protocol's code element with the code specified.
        /// </summary>
        public string Code {
            get {
                return m_Script.Code;
            }
            set {
                // This replaces only the script's code, and the protocol's own Code is left
                // unchanged.
                this.m_Script.Code = value;
            }
        }

        /// <summary>
        /// Subscribe to a series of events.
        /// </summary>
        /// <param name="SubscribeTo">One or more event types to subscribe to.</param>
        /// <param name="Subscriber">The subscriber instance.</param>
        public void Subscribe(EventType SubscribeTo, IEventSub Subscriber)
        {
            this.Validate();
            this.Result.Metadata.EventLog.Subscribe(SubscribeTo, Subscriber);
        }

        /// <summary>
        /// Removes the subscription from the event manager.
        /// </summary>
        /// <param name="UnsubscribeFrom">The event identifier.</param>
        /// <param name="Subscriber">The subscriber instance.</param>
        public void Unsubscribe(EventType UnsubscribeFrom, IEventSub Subscriber)
        {
            this.Validate();

            Result.Metadata.EventLog.Unsubscribe(UnsubscribeFrom, Subscriber);
        }

        /// <summary>
        /// Gets the number of subscriptions the event pub hub currently has.
        /// </summary>
        public int SubscriptionCount {
            get {
                this.Validate();

                return this.Result.Metadata.EventLog.SubscriptionCount;
            }
        }

        /// <summary>
        /// Validates the ProtocolEngine to ensure that it has all required elements.
        /// </summary>
        public void Validate()
        {
            this.m_Script.NotNull("Script");
            this.m_Tasks.NotNull("Tasks");

            this.m_Result.NotNull("Result");
        }

        /// <summary>
        /// Gets the state of the engine.
        /// </summary>
        public bool HasBeenModified {
            get {
                return m_HasBeenModified;
            }
        }
    }
}
