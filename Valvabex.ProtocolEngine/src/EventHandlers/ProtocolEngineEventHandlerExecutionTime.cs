using Valvabex.Generics.Business;
using LogMgr = Valvabex.Generics.Log;
using Valvabex.Generics;
using Valvabex.Results;
using System;

namespace Valvabex.Protocols.EventHandlers
{
    /// <summary>
    /// Handles events raised by Engine so as to time correctly
    /// </summary>
    internal sealed class ProtocolEngineEventHandlerExecutionTime : EventSub
    {
        #region Log

        /// <summary>
        /// The logging object
        /// </summary>
        private log4net.ILog m_Logging = LogMgr.Initialize();

        #endregion //Log

        #region m_ProtocolResult

        /// <summary>
        /// The session result to store data handler events into
        /// </summary>
        Result m_ProtocolResult;

        #endregion //m_ProtocolResult

        #region m_StartTime

        /// <summary>
        /// The time the session began at
        /// </summary>
        private DateTime m_StartTime = DateTime.MinValue;

        #endregion //m_StartTime

        #region m_FinishTime

        /// <summary>
        /// The time the session ended at
        /// </summary>
        private DateTime m_FinishTime = DateTime.MinValue;

        #endregion //m_FinishTime

        /// <summary>
        /// The standard constructor - injects protocol result variable
        /// </summary>
        /// <param name="ProtocolResult">The protocol result expecting to record the session execution time.</param>
        public ProtocolEngineEventHandlerExecutionTime(Result ProtocolResult)
        {
            m_ProtocolResult = ProtocolResult.NotNull("ProtocolResult");
            // Registered to run after the instruction executes, so the stamped times come from
            // completed events.
            HandlerExecution = Metadata.ExecutionType.Asynchronious;
        }

        /// <summary>
        /// Handles events raised by protocol engine so as to capture execution time sent from start to finish
        /// </summary>
        protected override void EventHandler(object Sender, EventType Type, Event Payload)
        {
            switch (Payload.Status)
            {
                case WorkflowStatus.Start:
                    // TimeSpan.MaxValue marks a session that has started but not finished, so a
                    // reader can tell it apart from a zero-length run.
                    m_StartTime = Payload.TimeStamp;
                    m_ProtocolResult.Metadata.Execution.ActualTime = TimeSpan.MaxValue;
                    break;

                case WorkflowStatus.Finish: 
                    m_FinishTime = Payload.TimeStamp;
                    // If the done event arrives with no start event first, m_StartTime is still
                    // DateTime.MinValue and the difference equals the finish timestamp's full tick
                    // count.
                    m_ProtocolResult.Metadata.Execution.ActualTime = m_FinishTime - m_StartTime;
                    break;
            }
        }
    }
}
