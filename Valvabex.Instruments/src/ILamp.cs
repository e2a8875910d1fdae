using System;
using Valvabex.Generics;

namespace Valvabex.Instruments
{
    /// <summary>
    /// A lamp is any physical light source
    /// </summary>
	public interface ILamp: IComponent, IInitializable, IUsageTimeMetrics
	{
        /// <summary>
        /// Turns on the lamp
        /// </summary>
		void TurnOn();

        /// <summary>
        /// Turns off the lamp
        /// </summary>
		void TurnOff();

        /// <summary>
        /// Collects if the lamp is turned on
        /// </summary>
        Boolean IsTurnedOn
        {
            // Lamp on or off.
            get;
        }
	}
}
