using log4net;
using System;

using Valvabex.Generics;
using Valvabex.Generics.Business;
using Valvabex.Protocols.EventHandlers;
using Valvabex.Results;
using Valvabex.Scripting;

namespace Valvabex.Protocols
{
    /// <summary>
    /// Represents the events specific to a protocol engine.
    /// </summary>
    public class ProtocolEngineEvents : EventMultiplexer
    {
        /// <summary>
        /// The logger for this protocol.
        /// </summary>
        protected ILog Logging = Log.Initialize();

        /// <summary>
        /// The result structure;
        /// </summary>
        private Result m_ProtocolResult;

        /// <summary>
        /// The script events of the engine.
        /// </summary>
        private IScriptContext m_ScriptContext;

        /// <summary>
        /// The notifications handler dispatcher.
        /// </summary>
        internal ProtocolEngineEventHandlerExecutionTime NotificationsHandler;

        /// <summary>
        /// The data acquisition handler.
        /// </summary>
        internal DataAcquisitionEventHandler DataAcquisitionHandler;

        /// <summary>
        /// Initializes a new instance of EngineEvents.
        /// </summary>
        public ProtocolEngineEvents(IScriptContext ScriptContext, Result ProtocolResult)
        {
            m_ScriptContext = ScriptContext.NotNull("ScriptContext");
            m_ProtocolResult = ProtocolResult.NotNull("ProtocolResult");
            Logging.DebugFormat("Initializing with Script Events Multiplexer '{0}'", m_ScriptContext.Events.ID.ToString());

            // Both the script's events and the result's event log feed this multiplexer, so
            // subscribers here see events from either source.
            Multiplex(m_ScriptContext.Events, EventMultiplexerFlow.Ascending);
            Multiplex(m_ProtocolResult.Metadata.EventLog, EventMultiplexerFlow.Ascending);

            // Configure event handlers
            NotificationsHandler = new ProtocolEngineEventHandlerExecutionTime(m_ProtocolResult);
            // Engine notifications go to the execution-time handler and audit events go to the
            // data acquisition handler; both write into the same result.
            this.Subscribe(EventType.ProtocolEngineNotification, NotificationsHandler);

            DataAcquisitionHandler = new DataAcquisitionEventHandler(m_ProtocolResult);
            this.Subscribe(EventType.Audit, DataAcquisitionHandler);
        }

        /// <summary>
        /// Destructor, cleans up resources used by the events engine.
        /// </summary>
        ~ProtocolEngineEvents()
        {
            // A finalizer can run even when the constructor threw, so fields may be null; the
            // checks below guard the unmultiplex calls.
            this.Unsubscribe(EventType.ProtocolEngineNotification, NotificationsHandler);
            this.Unsubscribe(EventType.Audit, DataAcquisitionHandler);

            if (m_ProtocolResult != null) {
                this.Unmultiplex(m_ProtocolResult.Metadata.EventLog);
            }

            if (m_ScriptContext != null) {
                this.Unmultiplex(m_ScriptContext.Events);
            }
        }
    }
}
