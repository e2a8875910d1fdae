/*
 * Receives events from the client's event log and, while active, echoes them to the console and
 * signals a waiting thread once the tracked task finishes. ClientManager subscribes it, switches
 * Active on and off around each wait, and supplies both the TaskID to match and the
 * ManualResetEvent to set. Events that arrive while it is inactive are dropped.
 */
using Valvabex.Generics;
using Valvabex.Generics.Business;
using Valvabex.Metadata;
using System;
using System.Threading;


namespace Valvabex.Utilities.PAdmin
{
    internal class EventListener : EventSub
    {
        #region Public Properties
        public override ExecutionType HandlerExecution { get { return ExecutionType.Synchronious; } }
        #endregion

        #region Internal Properties
        internal bool Active { get; set; }
        internal bool Verbose { get; private set; }

        internal ManualResetEvent TaskCompleteEvent { get; set; }

        internal Guid TaskID { get; set; }
        #endregion


        #region Constructors
        internal EventListener(bool verbose)
        {
            this.Verbose = verbose;
        }
        #endregion

        #region Protected Methods
        protected override void EventHandler(object sender, EventType type, Event payload)
        {
            if (!this.Active)
                return;

            if (this.Verbose)
            {
                String message = payload.ToString();

                Console.ForegroundColor = ConsoleColor.Gray;
                // Messages of 256 characters or more are replaced by their length, so a
                // 300-character payload prints as "300 bytes".
                Console.WriteLine(String.Format("  {0} event received from {1}: {2}", payload.Type.ToString(), payload.Source, message.Length < 256 ? message : String.Format("{0} bytes", message.Length)));
                Console.ForegroundColor = ConsoleColor.White;
            }

            // Check for task finished event
            TimeStampedParameters parameter_container = payload.Content as TimeStampedParameters;
            if (parameter_container != null)
            {
                // Check for idle task completion, which means a task was completed and no other tasks are running
                if (payload.Type == EventType.Task && payload.Status == WorkflowStatus.Finalized)
                {
                    IParameter work = null;
                    // Only a finalized Task event whose TaskID parameter equals the tracked TaskID
                    // releases the waiter; completions of other tasks are ignored.
                    if (parameter_container.Parameters.TryGetValue("TaskID", out work) && work.AsValueTypeOf<Guid>() == TaskID)
                    {
                        // The null-conditional covers the case where no wait has registered an
                        // event.
                        this.TaskCompleteEvent?.Set();
                        Console.WriteLine(String.Format("Task '{0}' complete", TaskID));
                    }
                }
            }
        }
        #endregion
    }
}
