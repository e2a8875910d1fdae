/*
 * Sets up a controller's starting state. Both constructors and the Controlled setter end in the
 * parameterless Initialize, which waits on the shared ready event, resets PendingState to
 * IsPending, restores the 60-second wait and signals ready.
 */
using System;

using Valvabex.Generics;
using Valvabex.WorkflowManager.Interfaces;

namespace Valvabex.WorkflowManager
{
    public partial class WorkflowController : IWorkflowController
    {
        // Constructors
        //
        public WorkflowController()
            : base()
        {
            Initialize();
        }

        public WorkflowController(IWorkflowNode ToControl)
        {
            Initialize(ToControl);
        }

        // Initializers
        //
        public void Initialize(IWorkflowNode ToControl)
        {
            Controlled = ToControl;
        }

        // Controlled object
        //
        public IWorkflowNode Controlled
        {
            get { return m_Controlled; }

            set
            {
                // This runs before the node is stored, so assigning a node waits out any claimed
                // operation and discards a custom WaitOnReadyTimeout.
                Initialize();
                m_Controlled = value;
            }
        }

        // Initialize values
        //
        public void Initialize()
        {
            // On first construction the timeout is still zero, but the event starts signaled, so
            // this check passes at once.
            Validations.IsTrue(m_Ready.WaitOne(WaitOnReadyTimeout), "System is currently waiting on pending tasks");
            //
            PendingState = WorkflowNodeAttributes.IsPending;
            WaitOnReadyTimeout = TimeSpan.FromSeconds(60);
            NowReady();
        }
    }
}
