using System;
using System.Threading;
using LogMgr = Valvabex.Generics.Log;
using Valvabex.Generics;
using Valvabex.Scripting;

namespace Valvabex.Protocols
{
    /// <summary>
    /// Used to execute a protocol script within a real thread
    /// </summary>
    internal class ProtocolEngineTaskExecuter : ProtocolEngineTask
    {
        #region m_Log

        /// <summary>
        /// Logging object
        /// </summary>
        log4net.ILog m_Log = LogMgr.Initialize();

        #endregion //m_Log

        #region m_ThreadID

        /// <summary>
        /// The thread ID this executer is using
        /// </summary>
        int m_ThreadID;

        #endregion //m_ThreadID

        #region Script

        /// <summary>
        /// The script contained in the task
        /// </summary>
        IScript Script;

        #endregion //Script

        #region ProtocolEngineTask

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="HostEngine">The engine invoking the task</param>
        public ProtocolEngineTaskExecuter(IProtocolEngine HostEngine)
            : base(HostEngine)
        {
        }

        #endregion //ProtocolEngineTask

        #region Procedure

        /// <summary>
        /// Actual method that will execute the script
        /// </summary>
        /// <param name="ExecutedScript">The script to execute, must be of type IScript</param>
        public override void Procedure(object ExecutedScript)
        {
            // Ensure initial state
            if (Script != null)
                throw new InvalidOperationException("Task already executing script");

            // Ensure that the correct type of script was received
            Script = ExecutedScript as IScript;
            // Script stays set once assigned, so a second call on the same executer always fails
            // the guard above, even after the first run has finished.
            if (Script == null)
                throw new InvalidOperationException("Invalid script to execute");
            
            // Start the profiler timer
            DateTime Started = DateTime.Now;

            // Execute the script!
            try
            {
                // Update the running thread ID
                m_ThreadID = Thread.CurrentThread.ManagedThreadId;

                // Let the script go!!!
                Script.Execute();
            }
            catch (System.Threading.ThreadAbortException TAe)
            {
                // A thread abort is logged but not rethrown here; the runtime still re-raises
                // ThreadAbortException at the end of this catch block unless the abort is reset.
                LogException(TAe);
                m_Log.Error("Thread Aborted!", TAe);
            }
            catch (Exception e)
            {
                // Any other failure is logged and then rethrown unchanged, so the caller still
                // sees the original exception after the finally block runs.
                LogException(e);
                m_Log.Error("Procedural Error", e);
                // Recorded here, before the finally block completes the task, so whoever wakes on
                // completion already finds the error in the engine's exceptions.
                Error = e;
                throw;
            }
            finally
            {
                m_Log.Debug("Execution complete");
                // Runs on every exit path, including abort and failure, so the script's variables
                // are logged even for a run that did not finish.
                LogScriptVariables(Script);

                // End profilling
                DateTime Ended = DateTime.Now;
                // Wall-clock duration from DateTime.Now, for example started 10:00:00 and ended
                // 10:00:05 gives 5 seconds; a system clock change during the run skews it.
                HostEngine.Profiler.Metrics.RunningTime = Ended - Started;

                // When we complete, set the flag
                IsComplete = true;
            }
        }

        #endregion //Procedure

        #region ProtocolEngineTask Members

        /// <summary>
        /// Holds 0 until Procedure starts executing the script, since it is only set inside the try
        /// block.
        /// </summary>
        public override int ThreadID
        {
            get
            {
                // Outsiders would be interested in the thread we use, not the thread we are waiting in
                // For that get the instance's thread ID
                return m_ThreadID;
            }
        }

        public override Guid ID
        {
            get
            {
                // The task shares the host engine's identity rather than having its own.
                return HostEngine.ID;
            }
        }

        /// <summary>
        /// Retrieves the human-readable name of the entity associated with the task
        /// </summary>
        public override string Name
        {
            get
            {
                // The name is the protocol ID of the engine's result, so Result must be set before
                // this is read.
                return HostEngine.Result.ProtocolID.ToString();
            }
        }

        /// <summary>
        /// Pauses the task's operations, usually corresponds to context switching
        /// </summary>
        public override void Pause()
        {
            // Pausing is delegated to the host engine, so it affects the engine as a whole, not
            // only this task.
            HostEngine.Pause();
        }

        /// <summary>
        /// Pauses the task's operation for a given number of milliseconds
        /// </summary>
        /// <param name="MSec">The number of milliseconds to pause</param>
        public override void Pause(int MSec)
        {
            HostEngine.Pause(MSec);
        }

        #endregion // ProtocolEngineTask
    }
}
