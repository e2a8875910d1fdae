using System;

using Valvabex.Generics;
using Valvabex.Generics.Business;

namespace Valvabex.Instruments
{
    /// <summary>
    /// Defined the contract for an instrument component
    /// </summary>
    public interface IComponent: IInitializable
	{
        /// <summary>
        /// Will sleep the component. Could represent powering components down
        /// and powering up with Initialize.
        /// </summary>
        /// <param name="Parameters">Any parameter to allow customization of the
        /// sleeping activity by the component</param>
        void Sleep( params Object[] Parameters );

        /// <summary>
        /// Will shutdown the component and cease any operation
        /// </summary>
        void Shutdown();

        /// <summary>
        /// A byte flag that will be checked to decide
        /// how the instrument will react to component
        /// errors
        /// </summary>
        ComponentErrorHandling ErrorHandling { get; set; }
    }
}
