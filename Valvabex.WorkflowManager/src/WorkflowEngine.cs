/*
 * Drives a single workflow recipe. Execute checks that a recipe and its environment exist, gives
 * the recipe this engine's event hub, merges the engine's global parameters into the environment's
 * shared parameters, and then runs the recipe. Abort, Continue and both Pause overloads run the
 * same checks and then forward to the recipe's controller. Every method logs and rethrows any
 * exception. The completion message in each finally block is written whether or not the call
 * succeeded.
 */
using System;

using log4net;

using Valvabex.Generics;
using Valvabex.WorkflowManager.Interfaces;

namespace Valvabex.WorkflowManager
{
    public sealed class WorkflowEngine : IWorkflowEngine
    {
        private WorkflowEvents m_Events;

        private ILog m_Logger;
         
        /// <summary>
        /// Each engine owns its own event hub and starts with an empty global parameter list, which
        /// Execute merges later.
        /// </summary>
        public WorkflowEngine()
        {
            m_Events = new WorkflowEvents();
            m_Logger = Log.Initialize();

            GlobalParameters = new ParameterList();
        }

        public WorkflowEngine(IWorkflowRecipe Recipe)
            : this()
        {
            // The value that Validations.NotNull returns is what gets stored as the recipe.
            Workflow = Validations.NotNull(Recipe, "Recipe");
        }

        #region Properties
        //
        public IWorkflowRecipe Workflow
        {
            get;
            set;
        }

        //
        public IWorkflowEvents Events
        {
            get { return m_Events; }
        }

        //
        //
        public IParameters GlobalParameters
        {
            get;
            set;
        }
        #endregion

        // Initializer
        //
        public void Initialize()
        {
            //
            // Nothing to do yet
        }

        // Synchronous execution
        //
        public void Execute()
        {
            try
            {
                m_Logger.Debug("Execution initiated");

                // All conditions must be met
                //
                Validations.NotNull(Workflow, "Workflow");
                // The environment is needed because its shared parameters receive the global
                // parameters in the next steps.
                Validations.NotNull(Workflow.Environment, "Environment");

                m_Logger.InfoFormat("Execution '{0}' initiated", Workflow.Name);

                // The recipe is handed this engine's events before it runs, so handlers registered
                // through Events see what the recipe raises. The merge has to happen before the
                // recipe runs so that protocols can read the global values. Settings made on
                // GlobalParameters after Execute starts are not merged.
                Workflow.Events = Events;
                //
                Workflow.Environment.SharedParameters.Merge(GlobalParameters);

                // Execute the recipe (this will guarantee a new thread is
                // instantiated in order to execute the many calls
                // for the workflow protocols
                //
                Workflow.Execute();
            }
            catch (Exception Excp)
            {
                m_Logger.Error(Excp);
                // Rethrowing keeps the failure visible to the caller after the error has been
                // logged.
                throw;
            }
            finally
            {
                // This message appears even when validation or execution threw.
                m_Logger.Debug("Execution complete");
            }
        }

        // Abort the currently executing recipe
        //
        public void Abort()
        {
            try
            {
                m_Logger.Debug("Execution abort request");

                // All conditions must be met
                //
                Validations.NotNull(Workflow, "Workflow");
                // Abort checks the environment too, although only Workflow.Controller is used
                // afterward.
                Validations.NotNull(Workflow.Environment, "Environment");
                //

                m_Logger.InfoFormat("Aborting '{0}' initiated", Workflow.Name);
                //
                Workflow.Controller.Abort();
            }
            catch (Exception Excp)
            {
                m_Logger.Error(Excp);
                throw;
            }
            finally
            {
                m_Logger.Debug("Execution abort request complete");
            }
        }

        // Resume the current recipe
        //
        public void Continue()
        {
            try
            {
                m_Logger.Debug("Execution resume request");

                // All conditions must be met
                //
                Validations.NotNull(Workflow, "Workflow");
                Validations.NotNull(Workflow.Environment, "Environment");

                m_Logger.InfoFormat("Resuming '{0}' initiated", Workflow.Name);
                //
                Workflow.Controller.Continue();
            }
            catch (Exception Excp)
            {
                m_Logger.Error(Excp);
                throw;
            }
            finally
            {
                m_Logger.Debug("Execution resume request complete");
            }
        }

        //
        //
        public event FlowControlHandler OnPaused;

        // Pause the current recipe immediately
        //
        public void Pause()
        {
            try
            {
                m_Logger.Debug("Execution pause request");

                // All conditions must be met
                //
                Validations.NotNull(Workflow, "Workflow");
                Validations.NotNull(Workflow.Environment, "Environment");

                // The engine's own OnPaused fires only after the controller's Pause returns
                // without throwing. It is separate from the controller's OnPaused, which fires
                // when the IsPaused state is committed.
                m_Logger.InfoFormat("Pausing '{0}' initiated", Workflow.Name);
                //
                Workflow.Controller.Pause();
                //
                //
                if (OnPaused != null)
                    OnPaused(null);
            }
            catch (Exception Excp)
            {
                m_Logger.Error(Excp);
                throw;
            }
            finally
            {
                m_Logger.Debug("Execution pause request complete");
            }
        }

        // Pause the current recipe for MSec milliseconds
        //
        public void Pause(int MSec)
        {
            try
            {
                m_Logger.Debug("Execution pause request");

                Validations.NotNull(Workflow, "Workflow");
                Validations.NotNull(Workflow.Environment, "Environment");

                // This timed pause follows the same order, raising OnPaused after the controller
                // call returns.
                m_Logger.InfoFormat("Pausing '{0}' for {1} ms initiated", Workflow.Name, MSec);
                //
                Workflow.Controller.Pause(MSec);
                //
                if (OnPaused != null)
                    OnPaused(null);
            }
            catch (Exception Excp)
            {
                m_Logger.Error(Excp);
                throw;
            }
            finally
            {
                m_Logger.Debug("Execution pause request complete");
            }
        }
    }
}
