/*
 * Runs an optional prerequisite recipe and then a list of protocols one at a time, holding
 * lock(this). Each protocol goes through a WorkflowProtocolInvoker that is kept in m_Invoker only
 * during the run, so Abort can reach it. A Progress handler registered for that protocol alone
 * updates its Duration, which the Duration getter sums. A pause check before each protocol can end
 * the run early. Continue simply calls Execute again, which skips protocols that report empty.
 * SegmentAttributes decides whether a protocol failure stops the remaining protocols.
 */
namespace Valvabex.WorkflowManager
{
    using Interfaces;
    using Generics;
    using Generics.Collections;
    using System;
    using System.ComponentModel;
    using System.Linq;
    using System.Runtime.Serialization;

    [DataContract(Namespace = "")]
    [KnownType(typeof(WorkflowProtocols))]
    [KnownType(typeof(WorkflowRecipe))]
    [KnownType(typeof(WorkflowEnvironment))]
    [KnownType(typeof(Generics.Parameters.Logic.ParameterLogic))]
    
    public class WorkflowSegment : WorkflowNodeContainer, IWorkflowSegment
    {
        /// <summary>
        /// Uses the same fixed-or-computed scheme as the recipe: null means the duration is
        /// computed.
        /// </summary>
        private TimeSpan? m_Duration;
        /// <summary>
        /// A recipe that runs in full before any protocol. While it is set, IsEmpty is always
        /// false.
        /// </summary>
        private IWorkflowRecipe m_Prerequisite = null;
        private IWorkflowProtocols m_Protocols = null;

        /// <summary>
        /// Non-null only from its creation in Execute until the finally block. Abort and the
        /// progress handler test it.
        /// </summary>
        private WorkflowProtocolInvoker m_Invoker = null;

        //------------------------------------------------

        public WorkflowSegment() : base()
        {
            // Goes through the Protocols setter, so the executing check applies.
            Protocols = new WorkflowProtocols();
        }

        //------------------------------------------------

        public WorkflowSegment(params IWorkflowProtocol[] ToExecute) : this()
        {
            // Adds the protocols in argument order.
            foreach (var prop in ToExecute) Protocols.Add(prop);
        }

        //------------------------------------------------

        public override bool IsEmpty
        {
            // A segment with a prerequisite never counts as empty, even with no protocols. The
            // recipe therefore removes it only when it is not stopped.
            get
            {
                //If pre-requisite is not empty
                if (Prerequisite != null) return false;

                //Else check protocol list for empty state
                else return Protocols == null || Protocols.Count == 0;
            }
        }

        public override void Initialize()
        {
        }

        [DataMember]
        [Browsable(false)]
        public IWorkflowRecipe Prerequisite
        {
            get
            {
                return m_Prerequisite;
            }

            set
            {
                // Refused while IsExecuting is set, because Execute runs the prerequisite during
                // that time.
                Validations.IsTrue(!Attributes.HasFlag(WorkflowNodeAttributes.IsExecuting), String.Format("'{0}' is currently executing and cannot be modified", Name), true);

                this.m_Prerequisite = value;
            }
        }

        [DataMember]
        [Browsable(false)]
        public IWorkflowProtocols Protocols
        {
            get
            {
                return m_Protocols;
            }

            set
            {
                // Refused while executing, because Execute iterates this list for the whole run.
                Validations.IsTrue(!Attributes.HasFlag(WorkflowNodeAttributes.IsExecuting), String.Format("'{0}' is currently executing and cannot be modified", Name), true);

                this.m_Protocols = value;
            }
        }

        [DataMember]
        [Browsable(true)]
        [ReadOnly(false)]
        [Description("Segment attributes")]
        [Category("Segment")]
        [DisplayName("Attributes")]
        public WorkflowSegmentAttributes SegmentAttributes
        {
            // This class reads only AbortWorkflowOnFailure, in Execute's catch block.
            get;
            set;
        }

        /// <summary>
        /// Holds lock(this) for the whole run, so a Continue blocks until a running Execute ends.
        /// Unlike the recipe, the condition check returns before the try block, so a segment whose
        /// conditions fail raises no Complete event and gets no IsComplete flag.
        /// </summary>
        public override void Execute()
        {
            lock (this)
            {
                //Validations
                Validate();

                //Clear status
                Attributes &= (~WorkflowNodeAttributes.IsError);

                //Check conditions
                if (!CheckExecuteConditions()) return;

                //Initialize
                Controller.Initialize(this);
                // The controller is bound to this segment before the empty Initialize override
                // runs.
                Initialize();

                try
                {
                    //Mark as executing
                    Attributes = WorkflowNodeAttributes.IsExecuting;
                    // Attributes now holds only IsExecuting, which also blocks the Prerequisite
                    // and Protocols setters until the finally block runs.
                    Events.Raise(WorkflowEventType.Execute, this, new TimeStampedMessage(String.Format("Segment '{0}' Executing", Name)), this);

                    //Execute pre-requisite recipe
                    if (Prerequisite != null)
                    {
                        //Initialize and execute recipe
                        PropagateEnvironmentAndExecute(Prerequisite);
                    }

                    //If pre-requisite was arborted do not continue
                    if (Attributes.IsStopped()) return;

                    //If no protocols to execute then exit
                    if (Protocols.Count == 0) return;

                    //Get protocol execution interceptor
                    m_Invoker = new WorkflowProtocolInvoker(Environment, Events);

                    //Define iterator
                    Iterator<IWorkflowProtocol> itr = new Iterator<IWorkflowProtocol>(Protocols);

                    //Begin execution innvocation
                    do
                    {
                        // In a do-while, continue jumps to itr.MoveNext(), so skipping an empty
                        // protocol still advances the iterator.
                        IWorkflowProtocol protocol = itr.Current;

                        //A protocol that ran to completion before a pause is not run again when the segment continues
                        if (protocol.IsEmpty) continue;

                        //If pause requested then break for nice execution upon protocols
                        if (HandlePauseRequest()) break;
                        
                        //Register for progress updates while this protocol runs
                        WorkflowEvent onProgress = delegate (IWorkflowNode source, ITimeStamped req, object data)
                        {
                            // The source is not compared, so any Progress event carrying a
                            // TimeStampedProgress updates this protocol. Events arriving after
                            // m_Invoker is nulled are ignored. Each iteration declares its own
                            // protocol variable, so the closure captures that iteration's
                            // protocol.
                            if (req is TimeStampedProgress && m_Invoker != null)
                            {
                                TimeStampedProgress progress = req as TimeStampedProgress;
                                // EndingIn becomes this protocol's Duration, which the segment's
                                // Duration getter adds up for protocols that have metadata.
                                protocol.Duration = progress.EndingIn;
                            }
                        };
                        // Registered for each protocol and removed in the finally block, so only
                        // one such handler from this segment is active at a time.
                        Events.Register(WorkflowEventType.Progress, onProgress);
                      
                        //Execute
                        try
                        {
                            //Invoke and wait for protocol completion
                            bool success = m_Invoker.BeginInvoke(protocol).Wait(ExecuteTimeout);
                            // Wait returns false if ExecuteTimeout passes while the protocol is
                            // still running. Afterwards the protocol's IsError is copied into this
                            // segment's flags, and AutoPause asks the controller to pause before
                            // the next protocol's pause check.
                            success.IsTimeOut(Events, this, new TimeStampedMessage(protocol.Name), protocol);

                            //Check results of execution
                            if (protocol.Attributes.HasFlag(WorkflowNodeAttributes.IsError)) Attributes |= WorkflowNodeAttributes.IsError;

                            //If auto-pause was requested by protocol then break upon conclusion of protocol
                            if (protocol.ProtocolAttributes.HasFlag(WorkflowProtocolAttributes.AutoPause)) Controller.Pause();
                        }

                        //Handle errors
                        catch (Exception e)
                        {
                            // Replaces every flag, IsExecuting included, with IsError. The finally
                            // block later adds IsComplete.
                            Attributes = WorkflowNodeAttributes.IsError;
                            Events.Raise(WorkflowEventType.Error, this, new TimeStampedMessage(e.Message), new TimeStampedException(e));

                            //If abort upon failure flag is set - stop execution of protocols
                            if (SegmentAttributes.HasFlag(WorkflowSegmentAttributes.AbortWorkflowOnFailure))
                            {
                                // With the flag set, the remaining protocols are skipped. Without
                                // it, the loop moves on to the next protocol.
                                break;
                            }
                        }

                        finally
                        {
                            // Runs on success, failure and break alike, so the handler never
                            // outlives its protocol's turn.
                            Events.Unregister(WorkflowEventType.Progress, onProgress);
                        }
                    }
                    while (itr.MoveNext());

                    //If pause was requested after last protocol - then notify
                    HandlePauseRequest();
                }

                finally
                {
                    //Mark as complete
                    Attributes &= (~WorkflowNodeAttributes.IsExecuting);
                    Attributes |= WorkflowNodeAttributes.IsComplete;
                    // Fires on every exit from the try block, including the early returns for a
                    // stopped prerequisite or an empty protocol list.
                    Events.Raise(WorkflowEventType.Complete, this, new TimeStampedMessage(String.Format("Segment '{0}' Execution Complete", Name)), this);

                    //Free invoker
                    m_Invoker = null;
                }
            }
        }

        public override IWorkflowNode TryFind(IIdentifiable ToFind)
        {
            // Checks this segment, then searches the prerequisite recipe in depth, then compares
            // protocol IDs. A protocol matches only by its own ID. ToFind must not be null.
            if (ID == ToFind.ID)
            {
                return this;
            }

            else
            {
                if (Prerequisite != null)
                {
                    var node = Prerequisite.TryFind(ToFind);
                    if (node != null) return node;
                }

                if (Protocols != null)
                {
                    var prop = Protocols.FirstOrDefault(p => p.ID == ToFind.ID);
                    if (prop != null) return prop;
                }

                return null;
            }
        }

        [DataMember]
        [Browsable(true)]
        [ReadOnly(true)]
        [Description("Estimated duration left for execution")]
        [Category("Runtime")]
        [DisplayName("Duration")]
        public override TimeSpan Duration
        {
            get
            {
                //Check if fixed
                if (m_Duration != null && m_Duration.HasValue) return m_Duration.Value;

                //Calculate
                else
                {
                    // Example: a 10s prerequisite with protocols of 3s and 4s, where the 4s one
                    // has a null Protocol, gives 13s. A protocol without a Protocol or its
                    // MetaData adds nothing.
                    TimeSpan duration = Prerequisite == null ? TimeSpan.FromSeconds(0.0) : Prerequisite.Duration;

                    //Calculate
                    foreach (var p in Protocols)
                    {
                        if (p.Protocol != null && p.Protocol.MetaData != null) duration += p.Duration;
                    }

                    return duration;
                }
            }

            set
            {
                // Fixes the value until deserialization clears it.
                m_Duration = value;
            }
        }


        [OnDeserialized]
        void OnDeserialized(StreamingContext Context)
        {
            // Cleared after deserialization, so the saved estimate is recomputed rather than kept
            // as fixed.
            m_Duration = null;
        }

        public override void Validate()
        {
            // Same checks as the recipe: Environment must be present and valid, and Events must be
            // present.
            Validations.NotNull(Environment, "Environment");
            Environment.Validate();

            Validations.NotNull(Events, "Events");
        }

        //------------------------------------------------

        public override void Abort()
        {
            // m_Invoker is null outside Execute, so between runs only the prerequisite is reached.
            // If the invoker's abort throws, the exception is rethrown and the prerequisite is not
            // aborted.
            try
            {
                //Abort protocol execution
                if (m_Invoker != null) m_Invoker.Abort();
            }
            
            catch(Exception e)
            {
                Logger.Error(e);
                throw;
            }

            try
            {
                //Abort pre-requisite recipe
                if (Prerequisite != null && Prerequisite.Controller != null) Prerequisite.Controller.Abort(); 
            }

            catch (Exception e)
            {
                Logger.Error(e);
                throw;
            }
        }

        //------------------------------------------------

        public override void Continue()
        {
            try
            {
                // Resuming is a fresh Execute: error flags are cleared, conditions are checked
                // again, the prerequisite runs again, and protocols that report IsEmpty are
                // skipped.
                Execute();
            }

            catch (Exception e)
            {
                Logger.Error(e);
                throw;
            }
        }

        /// <summary>
        /// Only the prerequisite is paused here. The protocol loop checks HandlePauseRequest before
        /// each protocol.
        /// </summary>
        public override void Pause()
        {
            try
            {
                //Current execution will be paused upon recipe pause.
                if (Prerequisite != null) Prerequisite.Pause();
            }

            catch (Exception e)
            {
                Logger.Error(e);
                throw;
            }
        }

        public override void Pause(int MSec)
        {
            try
            {
                // Passes MSec to the prerequisite. Without a prerequisite the call does nothing.
                if (Prerequisite != null) Prerequisite.Pause(MSec);
            }

            catch (Exception e)
            {
                Logger.Error(e);
                throw;
            }
        }
    }
}
