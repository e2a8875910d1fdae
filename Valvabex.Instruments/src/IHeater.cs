using System;
using Valvabex.Generics;

namespace Valvabex.Instruments
{
	/// <summary>
	/// Heater switched on with a target temperature.
	/// </summary>
	public interface IHeater: IComponent, IInitializable
	{
        /// <summary>
        /// Will turn a heater on and request a given temperature
        /// </summary>
		void TurnOn( Double temperature );

        /// <summary>
        /// Will turn a heater off
        /// </summary>
		void TurnOff();
	}
}
