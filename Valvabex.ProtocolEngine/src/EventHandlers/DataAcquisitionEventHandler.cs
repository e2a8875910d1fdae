using Valvabex.Generics;
using Valvabex.Generics.Business;
using Valvabex.Generics.Business.DataAcquisition;
using Valvabex.Metadata;
using Valvabex.Results;
using Result = Valvabex.Results.Result;
using LogMgr = Valvabex.Generics.Log;

namespace Valvabex.Protocols.EventHandlers
{
    /// <summary>
    /// Handles events raised by DataAcqusition handler
    /// </summary>
    internal sealed class DataAcquisitionEventHandler : EventSub
    {
        #region Log

        /// <summary>
        /// The logging object
        /// </summary>
        private log4net.ILog m_Logging = Generics.Log.Initialize();

        #endregion //Log

        #region m_ProtocolResult

        /// <summary>
        /// The session result to store data handler events into
        /// </summary>
        Result m_ProtocolResult;

        #endregion //m_ProtocolResult

        public DataAcquisitionEventHandler(Result ProtocolResult)
        {
            // A null result is rejected here so the handler never has to check before storing
            // readings.
            m_ProtocolResult = ProtocolResult.NotNull("ProtocolResult");
            // Registered to run before the instruction executes, unlike the execution time
            // handler, which runs after it.
            HandlerExecution = ExecutionType.Synchronious;
        }

        /// <summary>
        /// If received event has Content of data acquisition related - processes it
        /// </summary>
        protected override void EventHandler(object Sender, EventType Type, Event Payload)
        {
            // Ensure Payload is a data event. If not, return
            DataEventArgs DataEventArgs = Payload.Content as DataEventArgs;
            // Events whose content is not data acquisition related are ignored silently.
            if (DataEventArgs == null)
                return;

            // Handle event base on data type
            switch (DataEventArgs.DataEventType)
            {
                // Readings are appended, so repeated events for the same reading yield duplicate
                // entries.
                case DataEventType.ReadingAvailable:
                    // Add the new data reading to the session collection
                    m_ProtocolResult.DataReadingResults.Add(DataEventArgs.DataReadingResult);
                    m_Logging.DebugFormat(
                        "Event '{0}' received, result contains {1} data readings",
                        DataEventArgs.DataEventType.ToString(),
                        m_ProtocolResult.DataReadingResults.Count);
                    break;

                // Parameters are added or replaced, so the collection keeps one entry per
                // parameter instead of growing with each update.
                case DataEventType.ParameterAvailable:
                    // Update the session with the new parameter
                    m_ProtocolResult.DataParameters.AddOrReplace(DataEventArgs.DataParameter);
                    m_Logging.DebugFormat(
                        "Event '{0}' received, data parameters contains {1} entries",
                        DataEventArgs.DataEventType.ToString(),
                        m_ProtocolResult.DataParameters.Count);
                    break;

                default:
                    // Unrecognised data event types are logged and otherwise dropped.
                    LogMgr.DebugOnly(m_Logging, DataEventArgs.DataEventType, "Unknown data event type '{0}'");
                    break;
            }
        }
    }
}
