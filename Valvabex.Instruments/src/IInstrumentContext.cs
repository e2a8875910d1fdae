using Valvabex.Generics;
using Valvabex.Generics.Business;
using Valvabex.Communication;
using Valvabex.Scripting;

namespace Valvabex.Instruments
{
    /// <summary>
    /// Delivers all context information for working with an instrument
    /// </summary>
	public interface IInstrumentContext: IValidate
	{
        /// <summary>
        /// Handles what events to fire when executing protocols
        /// </summary>
        IScriptEvents Events
        {
            // Events fired while protocols run.
            get;
        }

        /// <summary>
        /// Controls how to go through the execution of a script
        /// </summary>
        IWorkflowControl Control
        {
            get;
        }

        /// <summary>
        /// Defines how to communicate with the motion controller
        /// </summary>
        Channel CommunicationChannel
        {
            // Channel used to talk to the motion controller.
            get;
        }
    }
}
