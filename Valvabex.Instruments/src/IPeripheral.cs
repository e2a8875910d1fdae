using Valvabex.Generics;
using Valvabex.Communication.Structures;

namespace Valvabex.Instruments
{
	/// <summary>
	/// A generic peripheral access interface.
	/// </summary>
	public interface IPeripheral : IComponent, IInitializable, IPeripheralID, IValidate, IRefreshable, IFlowControl
	{
		/// <summary>
		/// Peripheral parameter list
		/// </summary>
		PeripheralParameters Parameters { get; set; }

		/// <summary>
		/// Send a command to the device
		/// </summary>
		/// <param name="FWCommand">firmware command</param>
		void Send( string FWCommand );

        /// <summary>
        /// Will send a set of commands represented by a container parameter list
        /// and wait until the peripheral is at process completion.
        /// </summary>
        void SendAndWaitToFinish( ParameterList tosend );

		/// <summary>
		/// Get the peripheral device status
		/// </summary>
		PeripheralStatus Status { get; }

		/// <summary>
		/// Get the device status for peripheral or null if the device is not installed.
		/// </summary>
		PeripheralStatus GetPeripheralComponentStatus();
	}

}
