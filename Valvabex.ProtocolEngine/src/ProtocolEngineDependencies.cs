/*
 * Walks the protocol's dependency parameters and, for each one holding a protocol, builds a script
 * that shares the engine's product, profiler, channel, instrument and flow control. Each script is
 * then registered by protocol name in the main script's dependency list. Dependencies of
 * dependencies are followed recursively, and a name already in the list ends that branch.
 */
using log4net;

using Valvabex.Generics;
using Valvabex.Scripting;
using Valvabex.Generics.Business;

namespace Valvabex.Protocols
{
    /// <summary>
    /// Represents the dependencies for a protocol engine.
    /// </summary>
    class ProtocolEngineDependencies
    {
        /// <summary>
        /// The logger instance to use.
        /// </summary>
        private ILog m_Log = Log.Initialize();

        /// <summary>
        /// Initialize
        /// </summary>
        /// <param name="Engine"></param>
        public ProtocolEngineDependencies(ProtocolEngine Engine)
        {
            // These three must already be set, so the engine has to create its script and events
            // before constructing this object.
            Engine.Product.NotNull("Engine.Product");
            Engine.Script.NotNull("Engine.Script");
            Engine.Events.NotNull("Engine.Events");

            if (Engine.Protocol.MetaData.Execution.DependencyParameters != null) {
                foreach(IParameter Parameter in Engine.Protocol.MetaData.Execution.DependencyParameters.Values) {
                    // A parameter whose value does not convert to a protocol is skipped.
                    Protocol DependentProtocol = ((Parameter)Parameter).AsTypeOf<Protocol>();
                    if (DependentProtocol != null) {
                        Initialize(Engine, DependentProtocol);
                    }
                }
            }
        }

        /// <summary>
        /// Initializes this dependency's engines.
        /// </summary>
        private void Initialize(ProtocolEngine Engine, IProtocol DependentProtocol)
        {
            if (DependentProtocol == null)
                return;
            ProtocolEngineDependency DependencyEngine = new ProtocolEngineDependency(DependentProtocol, Engine);
            m_Log.InfoFormat("Initializing '{0}'", DependentProtocol.Name);

            var ForInstrument = Engine.Script.Context.Instrument;
            var Script = ProtocolEngineFactory.GetProtocolScriptEngine(DependencyEngine);

            Script.Context.Variables.Merge(DependentProtocol.MetaData.Execution.RequiredParameters);
            // Events raised by the dependency's script flow up into the engine's events, and
            // sharing Control lets Pause, Continue and Abort on the engine reach the dependency as
            // well.
            Engine.Events.Multiplex(Script.Context.Events, EventMultiplexerFlow.Ascending);
            Script.Context.Control = Engine.Script.Context.Control;

            // A repeated name returns here before recursing, which stops cycles such as A needing
            // B needing A; the script built above for the repeat is not registered.
            if (!Engine.Script.DependencyList.ContainsKey(DependentProtocol.Name)) {
                Engine.Script.DependencyList.Add(DependentProtocol.Name, Script);
            } else {
                return;
            }

            if (DependentProtocol.MetaData.Execution.DependencyParameters == null)
                return;

            foreach (IParameter Parameter in DependentProtocol.MetaData.Execution.DependencyParameters.Values)
            {
                Protocol SubDependentProtocol = ((Parameter)Parameter).AsTypeOf<Protocol>();
                if (SubDependentProtocol != null)
                {
                    Initialize(Engine, SubDependentProtocol);
                }
            }
        }
    }
}
