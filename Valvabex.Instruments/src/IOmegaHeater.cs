using Valvabex.Communication.Structures;


namespace Valvabex.Instruments
{
	/// <summary>
	/// Heater on a SuperHub peripheral port, with temperatures in Celsius.
	/// </summary>
	public interface IOmegaHeater: IPeripheral
	{
		/// <summary>
		/// Power on the Heater connected to the SuperHub Peripheral port.
		/// Sets target temperature of the heater controller.
		/// </summary>
		/// <param name="targetTemp">Target temperature in Celsius</param>
		void SetTemperature(double targetTemp);

		/// <summary>
		/// Poll and read the heater controller calculated temperature.
		/// </summary>
		/// <returns>returns the calculated temperature</returns>
		double ReadTemperature();

		/// <summary>
		/// Disables the power drivers on the output pins and stops the PID algorithm.
		/// </summary>
		void TurnOff();
	}
}
