using System;
using System.Collections.Generic;
using Valvabex.Generics;
using Valvabex.Generics.Business;
using Valvabex.Products;
using Valvabex.Results;
using Valvabex.Scripting;

namespace Valvabex.Protocols
{
    /// <summary>
    /// An object that sets up the script environment according to the protocol profile.
    /// Then it registers the resulting script to the decisioning engine.
    /// After that, the script is listened to.
    /// 
    /// <para>History:</para>
    /// <para>v1.5 - Script profile engine added</para>
    /// <para>v1.7.3 - Added Protocol to interface definition</para>
    /// </summary>
    public interface IProtocolEngine: IExecutableWithHooks, IExecutable, IExecutableHooks, IIdentifiable, ICodeContainer, IFlowControl, IEventHub, IValidate, IModified, IDisposable
    {
        /// <summary>
        /// The instance of the current consumable
        /// </summary>
        IProduct Product
        {
            // The consumable the engine currently runs against.
            get;
        }

        /// <summary>
        /// The instance of the current protocol
        /// </summary>
        IProtocol Protocol
        {
            get;
        }

        /// <summary>
        /// The profiler used by this engine.
        /// </summary>
        IProfiler Profiler
        {
            // The executer writes the script's wall-clock running time into this profiler's
            // metrics, so it must be set before a task runs.
            get;
        }

        /// <summary>
        /// The outcome of script's decisioning
        /// </summary>
        IScript Script
        {
            get;
        }

        /// <summary>
        /// Used to classify a specific type of event that can be called by this engine
        /// </summary>
        ProtocolEngineEvents Events
        {
            get;
        }

        /// <summary>
        /// The session information and executed instructions on a certain point of time
        /// </summary>
        Result Result
        {
            // Event handlers keep a reference to this result and fill it with readings, parameters
            // and execution time while the script runs.
            get;
        }

        /// <summary>
        /// An container to exceptions written into by the event handlers
        /// </summary>
        List<Exception> Exceptions
        {
            // A shared list that event handlers add exceptions to.
            get;
        }
    }
}
