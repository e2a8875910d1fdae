using System;
using System.Linq;

using Valvabex.Generics;
using Valvabex.Generics.Business;
using Valvabex.Communication.Structures;
using Valvabex.Instruments;

namespace Valvabex.Instruments
{
    /// <summary>
    /// Defines the functions of an input/output controller
    /// </summary>
	public interface IIOController: IValidate, IComponent, IInitializable
	{
        /// <summary>
        /// Get port data from an indexed controller
        /// </summary>
        /// <param name="PortNumber">The port number to get data from</param>
        int GetPortData( Int32 PortNumber );

        /// <summary>
        /// Get port data from a certain output from an indexed controller port
        /// </summary>
        /// <param name="PortNumber">The port number to get the output from</param>
        /// <param name="OutputID">The output number to fetch it from, 1-8</param>
        int GetPortData( Int32 PortNumber, Int32 OutputID );

        /// <summary>
        /// Set port data directly 
        /// </summary>
        /// <param name="PortNumber">The port number to set data to</param>
        /// <param name="PortData">The port data to set to</param>
        void SetPortData( Int32 PortNumber, Int32 PortData );

        /// <summary>
        /// Sets the output for an indexed controller port, value 1-3
        /// </summary>
        void SetPortData( Int32 portNumber, Int32 outputId, Int32 outputValue );

        /// <summary>
        /// Will set the negative edge mask
        /// </summary>
        /// <param name="PortNumber">The port, from 1:3</param>
        /// <param name="Mask">A mask to be set</param>
        void SetPortNegativeEdgeEnableMask( Int32 PortNumber, Int32 Mask );

        /// <summary>
        /// Will set the positive edge mask
        /// </summary>
        /// <param name="PortNumber">The port, from 1:3</param>
        /// <param name="Mask">A mask to be set</param>
        void SetPortPositiveEdgeEnableMask( Int32 PortNumber, Int32 Mask );
    }
}
