using Valvabex.Generics;
using Valvabex.Instruments;
using Valvabex.Scripting;

namespace Valvabex.Protocols
{
    /// <summary>
    /// Represents a dependency of the engine being initialized
    /// </summary>
    class ProtocolEngineDependency : ProtocolEngineBase
    {
        /// <summary>
        /// Initializes with a dependency execution.
        /// </summary>
        /// <param name="ToExecute"></param>
        public ProtocolEngineDependency(IProtocol ToExecute, ProtocolEngine Engine) : base(ToExecute, Engine.Product, Engine.Profiler, Engine.CommunicationChannel, Engine.Instrument)
        {
        }
    }
}
