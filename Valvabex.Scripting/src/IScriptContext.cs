using System.Linq;

using Valvabex.Generics;

using Valvabex.Communication;

namespace Valvabex.Scripting
{
    /// <summary>
    /// Per-run state that a script's execution hooks operate on.
    /// </summary>
    public interface IScriptContext : IValidate, IExecutableHooks
    {
        /// <summary>
        /// A dictionary of invokation parameters.
        /// </summary>
        VariableList Variables { get; }

        /// <summary>
        /// A list of events that gets dispatched
        /// </summary>
        ScriptEvents Events { get; }

        /// <summary>
        /// A dictionary of all of the direct dependencies of the instance of this script.
        /// </summary>
        ScriptCollectionByName DependencyList { get; }

        /// <summary>
        /// The communication channel taken from the script's parameters.
        /// </summary>
        Channel CommunicationChannel { get; }

        /// <summary>
        /// An updated instrument proxy; aggregated from the parameterization received from the communication channel.
        /// </summary>
        object Instrument { get;}

        /// <summary>
        /// Optional product object; ScriptContext allows it to be set once.
        /// </summary>
        object Product { get; }

        IScriptContextRuntime Runtime { get; }
    }
}
