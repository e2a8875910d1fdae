using System;
using Valvabex.Generics;

namespace Valvabex.Instruments
{
	/// <summary>
	/// Footprint for instrument diagnostics object
	/// </summary>
	public interface IDiagnostics: IComponent, IInitializable
	{
        #region Public API

        /// <summary>
        /// Collects the current temperature
        /// </summary>
        Double CurrentTemperature { get; }

        /// <summary>
        /// Collects the current humidity
        /// </summary>
        Double CurrentHumidity { get; }

		/// <summary>
		/// Gets or sets the serial number.
		/// </summary>
		/// <value>The serial number.</value>
		String SerialNumber { get; set; }

		/// <summary>
		/// Gets or sets the name of the instrument.
		/// </summary>
		/// <value>The name of the instrument.</value>
		String InstrumentName { get; set; }

        /// <summary>
        /// Gets the calibration parameters for instrument. See 
        /// <see cref="InstrumentCalibrationPayload"/>
        /// </summary>
        IParameters Calibration { get; }

        /// <summary>
        /// Schedules the next instrument service date.
        /// </summary>
        /// <param name="DaysForward">The days forward to be used to calculate next service date.
        ///  Defaults to 365 days.</param>
        void ScheduleServiceDate( Int32 DaysForward = 365 );

        #endregion
    }
}
