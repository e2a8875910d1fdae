using System;
using Valvabex.Generics;

namespace Valvabex.Instruments
{
	/// <summary>
	/// Heater that reports its own temperature.
	/// </summary>
	public interface IHeaterAuto: IHeater, IComponent, IInitializable
	{
        /// <summary>
        /// Get the temperature from the heater
        /// </summary>
		Double Temperature
        {
            get;
        }

        /// <summary>
        /// Fetches the reporting interval from lower levels which
        /// must satisfy a minimum of 10Hz
        /// </summary>
		TimeSpan ReportingInterval
        {
            // The reporting interval must allow at least 10 Hz, i.e. 100 ms or less.
            get;
        }
	}
}
