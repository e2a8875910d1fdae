/*
 * Runs a recipe's segments while holding lock(this) for the whole run. Execute clears each
 * segment's flags and binds the controller. It then takes segments from
 * Segments.GetPendingForExecution and runs each one on a task, waiting at once unless the segment
 * is asynchronous. Segments that are empty or not stopped are removed from the list, so a later
 * Execute or Continue resumes with whatever is left. Abort and both Pause overloads forward to
 * each segment's controller, and Duration estimates the remaining time from the segments still
 * listed.
 */
namespace Valvabex.WorkflowManager
{

    using Interfaces;
    using Generics;
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Runtime.Serialization;
    using System.Threading;
    using System.Threading.Tasks;
    using WorkflowManager.Utility;

    [DataContract(Namespace = "")]
    [KnownType(typeof(WorkflowSegment))]
    [KnownType(typeof(WorkflowSegments))]
    
    public class WorkflowRecipe : WorkflowNodeContainer, IWorkflowRecipe
    {
        /// <summary>
        /// A fixed duration set through the setter. While it is null, the getter computes the
        /// duration from the segments.
        /// </summary>
        private TimeSpan? m_Duration;

        private IWorkflowSegments m_Segments = null;

        public WorkflowRecipe() : base()
        {
            // Goes through the Segments setter, so the executing check applies even during
            // construction.
            Segments = new WorkflowSegments();
        }

        public WorkflowRecipe(params IWorkflowSegment[] Segments) : this()
        {
            // Appends the segments in argument order through the list's Add.
            foreach (var s in Segments) this.Segments.Add(s);
        }

        public override bool IsEmpty
        {
            get
            {
                // Execute removes segments as they finish, so a recipe whose segments all ran
                // reports empty. m_Segments must not be null here.
                return m_Segments.Count == 0;
            }
        }

        public override void Initialize()
        {
        }

        [DataMember]
        [Browsable(false)]
        public IWorkflowSegments Segments
        {
            get
            {
                return m_Segments;
            }

            set
            {
                // Replacing the list is refused while IsExecuting is set, because Execute reads
                // Segments for the whole run.
                Validations.IsTrue(!Attributes.HasFlag(WorkflowNodeAttributes.IsExecuting), String.Format("'{0}' is currently executing and cannot be modified", Name), true);

                this.m_Segments = value;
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
                if (m_Duration != null && m_Duration.HasValue)
                {
                    return m_Duration.Value;
                }
                //Calculate
                else
                {
                    // Example with sync A 2s, sync B 3s, async C 5s, sync D 1s and async E 4s.
                    // linearTime sums the sync segments: 6s. asyncFront sums the sync segments
                    // before the first async one: 5s. asyncTime keeps the longest async segment
                    // (5s) and then has asyncFront added, giving 10s. The result is the larger
                    // estimate, 10s.
                    TimeSpan linearTime = TimeSpan.FromMilliseconds(0.0);
                    TimeSpan asyncFront = TimeSpan.FromMilliseconds(0.0);
                    TimeSpan asyncTime = TimeSpan.FromMilliseconds(0.0);
                    // Iterates a copy, so segments removed by running tasks do not disturb the
                    // loop.
                    foreach (var s in this.Segments.ToSafeList())
                    {
                        if (!s.ExecuteAsynchronous)
                        {
                            linearTime += s.Duration;

                            //Keep sync in front of async
                            if (asyncTime.TotalMilliseconds == 0.0)
                            {
                                // asyncTime stays zero only until an async segment with a non-zero
                                // duration appears, so sync segments after that point are not
                                // added here.
                                asyncFront += s.Duration;
                            }
                        }
                        else
                        {
                            // Async segments are treated as overlapping, so only the longest one
                            // counts.
                            if (s.Duration > asyncTime) asyncTime = s.Duration;
                        }
                    }

                    //Bring async to front
                    asyncTime += asyncFront;

                    return linearTime.CompareTo(asyncTime) > 0 ? linearTime : asyncTime;
                }
            }

            set
            {
                // Any value, zero included, is returned unchanged by the getter until
                // deserialization clears it.
                m_Duration = value;
            }
        }


        [OnDeserialized]
        void OnDeserialized(StreamingContext Context)
        {
            // DataContract deserialization sets Duration through the setter. Clearing it here
            // makes a loaded recipe compute its duration again instead of keeping the saved
            // estimate as fixed.
            m_Duration = null;
        }


        /// <summary>
        /// Because of lock(this), a second Execute, or a Continue that calls Execute, blocks until
        /// this run ends. The finally block runs on every exit, including the early return when
        /// conditions fail, so Complete is raised and IsComplete is set even when nothing ran.
        /// </summary>
        public override void Execute()
        {
            lock (this)
            {
                try
                {
                    //Validations
                    Validate();

                    //Clear failure and pause status since execution retrials (and continuation) can occur
                    for (int i = 0; i < Segments.Count; i++) Segments[i].Attributes &= ~(WorkflowNodeAttributes.IsError | WorkflowNodeAttributes.IsPaused | WorkflowNodeAttributes.IsComplete);

                    //Check conditions
                    if (!CheckExecuteConditions()) return;

                    //Initialize
                    Controller.Initialize(this);

                    //Execute protocols --------------------------------------------

                    //Tracker if all previous executions were successfull or not
                    bool success = true;

                    //List of async executions
                    List<Task> taskList = new List<Task>();

                    //Mark as executing
                    Attributes = WorkflowNodeAttributes.IsExecuting;
                    // Attributes now holds IsExecuting alone, which drops earlier flags such as
                    // IsComplete and blocks the Segments setter until the finally block runs.
                    Events.Raise(WorkflowEventType.Execute, this, new TimeStampedMessage(String.Format("Recipe '{0}' Executing", Name)), this);

                    // The inner loop launches segments. The end of each pass waits for the
                    // asynchronous ones. The outer loop repeats while segments remain and success
                    // is still true.
                    do
                    {
                        //Continue to exec until segments are available for execution or until timeout
                        while (Segments.Count > 0 && CheckContinueToExecute())
                        {
                            //If need to wait - or if pause requested on protocol execution end
                            if (CheckPauseRequest() && taskList.Count == 0 && HandlePauseRequest()) return;

                            //Get next protocol pending for execution
                            var segment = Segments.GetPendingForExecution();
                            // Null means no segment is ready yet, so the loop polls every
                            // WorkflowDefs.SpinTime instead of leaving.
                            if (segment == null) //Wait until execution is available
                            {
                                Thread.Sleep(WorkflowDefs.SpinTime);
                            }
                            else
                            {
                                //Create async execution task
                                var task = Task.Factory.StartNew(() =>
                                {
                                    //------------------------------------------------------------
                                    try
                                    {
                                        // Runs on the task, so its exceptions surface when the
                                        // task is waited on: through Wait for a synchronous
                                        // segment, or through WaitAll for an asynchronous one.
                                        PropagateEnvironmentAndExecute(segment);
                                    }

                                    finally
                                    {
                                        //If execution of protocol was successfull then remove from execution queue
                                        if (segment.IsEmpty || !segment.Attributes.IsStopped())
                                        {
                                            // Removal is how the loops end. For example, three
                                            // synchronous segments that each finish leave
                                            // Segments.Count at 0.
                                            Segments.Remove(segment);
                                        }
                                        //Otherwise keep for further re-execution
                                        else if (segment.Attributes.HasFlag(WorkflowNodeAttributes.IsError))
                                        {
                                            // A stopped segment stays listed for a later run. An
                                            // Error event is raised only when it also carries
                                            // IsError.
                                            Events.Raise(WorkflowEventType.Error, this, new TimeStampedMessage("Execution failure"));
                                        }
                                    }

                                });

                                //Execute
                                if (segment.ExecuteAsynchronous)
                                {
                                    // Asynchronous tasks are only collected here and are waited on
                                    // together after the inner loop.
                                    taskList.Add(task);
                                }
                                else
                                {
                                    // A synchronous segment blocks the loop for up to its own
                                    // ExecuteTimeout. success keeps only the result of this latest
                                    // wait.
                                    success = task.Wait(segment.ExecuteTimeout);
                                    success.IsTimeOut(Events, segment, new TimeStampedMessage(String.Format("'{0}' Timed Out", segment.Name)));
                                }
                            }
                        }

                        // Leaves without waiting for outstanding asynchronous tasks, and the
                        // finally block still marks the recipe complete.
                        if (!CheckContinueToExecute()) return;

                        //Wait for asynchronous executions
                        success &= Task.WaitAll(taskList.ToArray(), ExecuteTimeout);
                        // The asynchronous batch shares the recipe's ExecuteTimeout. A false
                        // result here, or from the latest synchronous wait, ends the outer loop
                        // even if segments remain.
                        success.IsTimeOut(Events, this, new TimeStampedMessage(Name));
                    }
                    while (Segments.Count > 0 & success);

                    //If pause was requested after last protocol - then notify
                    HandlePauseRequest();

                    //------------------------------------------------
                }

                catch (Exception e)
                {
                    // Replaces all flags with IsError. The finally block then adds IsComplete, so
                    // a failed run ends with IsError and IsComplete set.
                    Attributes = WorkflowNodeAttributes.IsError;
                    Logger.Error(e);
                    throw;
                }

                finally
                {
                    //Mark as complete
                    Attributes |= WorkflowNodeAttributes.IsComplete;
                    Attributes &= ~WorkflowNodeAttributes.IsExecuting;
                    // Raised after both flag changes, so handlers see IsComplete set and
                    // IsExecuting cleared.
                    Events.Raise(WorkflowEventType.Complete, this, new TimeStampedMessage(String.Format("Recipe '{0}' Execution Complete", Name)), this);
                }
            }
        }

        /// <summary>
        /// An exception from one controller is logged and rethrown, so segments after it in the
        /// list are not aborted.
        /// </summary>
        public override void Abort()
        {
            try
            {
                if (Segments != null)
                {
                    foreach (var s in Segments)
                    {
                       s.Controller.Abort();
                    }
                }
            }

            catch (Exception e)
            {
                Logger.Error(e);
                throw;
            }
        }

        /// <summary>
        /// Same forwarding as Abort, and it likewise stops at the first exception.
        /// </summary>
        public override void Pause()
        {
            try
            {
                if (Segments != null)
                {
                    foreach (var s in Segments)
                    {
                        s.Controller.Pause();
                    }
                }
            }

            catch (Exception e)
            {
                Logger.Error(e);
                throw;
            }
        }

        /// <summary>
        /// MSec is passed unchanged to each segment's controller.
        /// </summary>
        public override void Pause(int MSec)
        {
            try
            {
                if (Segments != null)
                {
                    foreach (var s in Segments)
                    {
                        s.Controller.Pause(MSec);
                    }
                }
            }

            catch (Exception e)
            {
                Logger.Error(e);
                throw;
            }
        }

        public override void Continue()
        {
            try
            {
                // A recipe that is not executing is restarted, which runs only the segments still
                // listed. A running recipe is resumed through the environment's invokers, without
                // taking the recipe lock.
                if (!Attributes.HasFlag(WorkflowNodeAttributes.IsExecuting)) Execute();
                else Environment.Executing.Continue();
            }

            catch (Exception e)
            {
                Logger.Error(e);
                throw;
            }
        }

        public override void Validate()
        {
            // Execute calls this first. Environment must be non-null and valid, and Events must be
            // non-null. Controller is not checked here.
            Validations.NotNull(Environment, "Environment");
            Environment.Validate();

            Validations.NotNull(Events, "Events");
        }

        public override IWorkflowNode TryFind(IIdentifiable ToFind)
        {
            // Searches depth first: this recipe, then each segment in list order, and the first
            // match wins. ToFind must not be null, because its ID is read first.
            if (ID == ToFind.ID) return this;
            if (Segments != null)
            {
                foreach (var d in Segments)
                {
                    IWorkflowNode props = d.TryFind(ToFind);
                    if (props != null) return props;
                }
            }

            return null;
        }
    }
}
