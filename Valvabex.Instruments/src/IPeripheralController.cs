using Valvabex.Generics;
using Valvabex.Communication.Structures;

namespace Valvabex.Instruments
{
	/// <summary>
	/// Returns the peripheral for a given ID.
	/// </summary>
	public interface IPeripheralController: IValidate, IComponent, IInitializable, IFlowControl
	{
		/// <summary>
		/// peripheral pipe mechanism through SuperHub via peripheral bus proxing instrument driven via serial bus.
		/// </summary>
		/// <param name="IdPeripheral">The peripheral ID</param>
		/// <returns>IPeripheral interface</returns>
		IPeripheral this[ IPeripheralID IdPeripheral ] { get; }
	}
}
