using System;
using System.ComponentModel;
using System.Runtime.Serialization;
using Valvabex.Generics;
using Valvabex.Generics.Parameters;
using Valvabex.WorkflowManager.Interfaces;
using log4net;

namespace Valvabex.WorkflowManager
{
    /// <summary>
    /// Represents a container of WorkflowNodes
    /// </summary>
    [DataContract(
        Namespace = ""
    )]
    public abstract class WorkflowNodeContainer:
        WorkflowNode,
        IWorkflowNodeContainer
    {
        #region Members
        private IParameterLogic m_ExecuteConditions;
        private ILog m_Logger;
        private IWorkflowController m_Controller;
        #endregion
        #region Abstract Methods
        /// <summary>
        /// Executes the workflow
        /// </summary>
        public abstract void Execute();

        /// <summary>
        /// Tries to find an IWorkflowNode based on a comparison - returns null if not found
        /// </summary>
        /// <param name="ToFind">The implementation of IIdentifiable to use for comparison</param>
        /// <returns>IWorkflowNode if found, otherwise null</returns>
        public abstract IWorkflowNode TryFind(IIdentifiable ToFind);

        /// <summary>
        /// Aborts any current execution
        /// </summary>
        public abstract void Abort();

        /// <summary>
        /// Lets the WorkflowNode know a response to a pause was received and execution can continue
        /// </summary>
        public abstract void Continue();

        /// <summary>
        /// Pauses execution until continued
        /// </summary>
        public abstract void Pause();

        /// <summary>
        /// Pauses execution for MSec milliseconds
        /// </summary>
        /// <param name="MSec">Number of milliseconds to wait before timeout and resume execution</param>
        public abstract void Pause(int MSec);

        /// <summary>
        /// Validates the containing structure between its children
        /// </summary>
        public abstract void Validate();
        #endregion
        #region Handlers

        /// <summary>
        /// Occurs when execution has been paused. Please note one should not use any BLClient calls within this body since it is executed
        /// on the same thread as the BLClient callback thread such that a deadlock can occur when BLClient callback thread is not able to
        /// return and the new call (which is blocking BLClient callback thread) takes place.
        /// </summary>
        public event FlowControlHandler OnPaused;
        #endregion

        #region Readonly Properties
        /// <summary>
        /// Cached logger
        /// </summary>
        protected ILog Logger
        {
            get
            {
                // Lazy, and not locked: two threads reading this at the same time can each call
                // Initialize once.
                if (m_Logger==null)
                {
                    m_Logger=Valvabex.Generics.Log.Initialize();
                }
                return m_Logger;
            }
        }

        #endregion
        #region Protected
        /// <summary>
        /// Passes the target container's Environment to all Children, calls its Execute and returns updated attributes
        /// </summary>
        /// <param name="Target">Target container to prepare and Execute</param>
        protected virtual WorkflowNodeAttributes PropagateEnvironmentAndExecute(IWorkflowNodeContainer Target)
        {
            try
            {
                // A null target counts as already finished, so callers can pass optional children
                // without checking them first.
                if (Target==null)
                {
                    return WorkflowNodeAttributes.IsComplete;
                }
                // Hand the child a transferred copy of this container's environment, merged with
                // its own, so shared parameters set upstream reach the child before it runs.
                Target.Environment=Environment.Transfer(Target.Environment);
                // An event sink the child already has is kept; only a missing one is filled from
                // this container, so events from nested nodes reach the same listeners.
                if (Target.Events==null)
                {
                    Target.Events=Events;
                }
                Target.Execute();
                // Only a paused or errored result is merged up. A normal completion leaves this
                // container's flags as they are, so the parent keeps running its next child.
                if (Target.Attributes.IsStopped())
                {
                    // OR-merging adds flags and never clears them: once a child reports IsError,
                    // this container keeps IsError until something else resets its Attributes.
                    Attributes=Attributes | Target.Attributes;
                }
                return Attributes;
            }
            catch (Exception e)
            {
                //Container specific error flag
                Attributes=Attributes | WorkflowNodeAttributes.IsError;
                // The error flag is set before logging and rethrowing, so callers higher up see
                // IsError on this container even if they catch the exception.
                Logger.Error(e);
                throw;
            }
        }

        /// <summary>
        /// Returns true if a pause request is pending, false otherwise
        /// </summary>
        /// <returns></returns>
        protected virtual Boolean CheckPauseRequest()
        {
            // Only reads the controller's pending state and changes nothing; HandlePauseRequest
            // does the commit.
            return Controller.PendingState.HasFlag(WorkflowNodeAttributes.IsPausing);
        }

        /// <summary>
        /// Commits a paused state if pause request is pending
        /// </summary>
        /// <returns>True if a state change has been committed, false otherwise</returns>
        protected virtual Boolean HandlePauseRequest()
        {
            if (!CheckPauseRequest())
            {
                return false;
            }
            // The paused state is committed before the listeners are told, so any handler that
            // checks the controller already sees IsPaused.
            Controller.CommitState(WorkflowNodeAttributes.IsPaused);
            if (OnPaused!=null)
            {
                // The sender passed is null, not this container.
                OnPaused(null);
            }
            // Raised on every committed pause. Events must be set by this point, or a pending
            // pause ends in a NullReferenceException after the state is already committed.
            Events.Raise(
                            WorkflowEventType.Progress,
                            this,
                            new TimeStampedMessage("Paused by request"),
                            this
                                  );
            return true;
        }

        /// <summary>
        /// Returns true if execution should continue to run, false otherwise
        /// </summary>
        /// <returns></returns>
        protected virtual Boolean CheckContinueToExecute()
        {
            // Pausing and errors both stop the run loop. A pending pause request has no effect
            // here until HandlePauseRequest turns it into IsPaused.
            return !Attributes.HasFlag(WorkflowNodeAttributes.IsError) &&
                   !Attributes.HasFlag(WorkflowNodeAttributes.IsPaused);
        }

        /// <summary>
        /// Returns true if execution conditions are met, false otherwise
        /// </summary>
        /// <returns></returns>
        protected virtual Boolean CheckExecuteConditions()
        {
            Boolean result=true;
            try
            {
                // With no conditions set, the node always runs. The finally block still logs
                // "True" for this case.
                if (ExecuteConditions==null)
                {
                    return result;
                }
                if (Environment.SharedParameters!=null)
                {
                    Logger.DebugFormat(
                                       "Evaluating Execute Conditions for '{0}'", 
                                       Environment.SharedParameters.ToString()
                                       );
                }
                // Conditions are evaluated against the current shared parameters, so this must be
                // called after the parent has propagated its environment.
                ExecuteConditions.Update(Environment.SharedParameters);
                result=ExecuteConditions.Logic;
                return result;
            }
            catch (Exception ex)
            {
                Logger.Error(ex);
                throw;
            }
            finally
            {
                // Runs on every path. When evaluation throws, the value logged is the default
                // true, not an evaluated result.
                Logger.InfoFormat("Execute Conditions evaluated as {0}", result.ToString());
            }
        }

        #endregion
        #region Constructors

        /// <summary>
        /// Default constructor : Sets various class instance default variables
        /// </summary>
        public WorkflowNodeContainer()
        {
            // New containers start with the largest allowed timeout; callers lower it through the
            // property if needed.
            ExecuteTimeout=WorkflowDefs.MaxTimeout;
        }

        #endregion
        #region IWorkflowNode Members


        /// <summary>
        /// Represents the controller class for handling commands
        /// </summary>
        /// <exclude/>
        [Browsable(false)]
        public virtual IWorkflowController Controller
        {
            get
            {
                // Created lazily and bound to this container, so every call on this instance
                // shares one controller and one pending state.
                if (m_Controller==null)
                {
                    m_Controller=new WorkflowController(this);
                }
                return m_Controller;
            }
        }

        #endregion
        #region IWorkflowNodeContainer Members

        /// <summary>
        /// True for asynchronous execution, false for synchronous
        /// </summary>
        [DataMember]
        [Browsable(true)]
        [ReadOnly(true)]
        [Description("TRUE to indicated asynchronous execution, FALSE for synchronous")]
        [Category("Runtime")]
        [DisplayName("Asynchronous")]
        public virtual Boolean ExecuteAsynchronous {get;set;}

        /// <summary>
        /// Represents the conditional logic for execution
        /// </summary>
        [DataMember]
        [Browsable(true)]
        [ReadOnly(true)]
        [Description("Workflow execute conditions")]
        [Category("Runtime")]
        [DisplayName("Attributes")]
        public virtual IParameterLogic ExecuteConditions
        {
            get
            {
                return m_ExecuteConditions;
            }
            set
            {
                // Rejects changes while this container is flagged IsExecuting, so the conditions
                // cannot be swapped in the middle of a run.
                Validations.IsTrue(
                    !Attributes.HasFlag(WorkflowNodeAttributes.IsExecuting),
                    string.Format("'{0}' is currently executing and cannot be modified", Name), 
                    true);
                m_ExecuteConditions=value;
            }
        }

        /// <summary>
        /// Execution timeout
        /// </summary>
        [DataMember]
        [Browsable(true)]
        [ReadOnly(false)]
        [Description("Maximum time to wait on node execution")]
        [Category("Runtime")]
        [DisplayName("ExecuteTimeout")]
        public virtual TimeSpan ExecuteTimeout {get;set;}

        /// <summary>
        /// Represents the workflow execution environment
        /// </summary>
        [DataMember]
        [Browsable(false)]
        public virtual IWorkflowEnvironment Environment {get;set;}

        #endregion
        #region IWorkflowEvents

        /// <summary>
        /// Workflow events
        /// </summary>
        [Browsable(false)]
        public virtual IWorkflowEvents Events
        {
            get;
            set;
        }

        #endregion
    }

    /// <summary>
    /// Represents the extensions to the WorkflowNodeAttributes type
    /// </summary>
    public static class WorkflowNodeExtensions
    {
        /// <summary>
        /// Returns true if the node should be considered stopped
        /// </summary>
        /// <param name="ToEvaluate"></param>
        /// <returns></returns>
        public static Boolean IsStopped(this WorkflowNodeAttributes ToEvaluate)
        {
            // Paused or errored counts as stopped. Complete and executing states do not.
            return ToEvaluate.HasFlag(WorkflowNodeAttributes.IsPaused) ||
                   ToEvaluate.HasFlag(WorkflowNodeAttributes.IsError);
        }
    }
}
