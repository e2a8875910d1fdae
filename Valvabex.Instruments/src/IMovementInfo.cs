using Valvabex.Generics;
using Valvabex.Generics.Business;
using Valvabex.Instruments;
using Valvabex.Instruments.Parameters;

namespace Valvabex.Instruments
{
    /// <summary>
    /// Defines what is and how can be mentioned an axis movement
    /// </summary>
    public interface IMovementInfo: IComponent, IInitializable, IHomed
	{
        /// <summary>
        /// Gets the axis id.
        /// </summary>
		int AxisID { get; }

        /// <summary>
        /// Fetch information from motion controller for axis
        /// </summary>
        AxisParameters Info { get; }

        /// <summary>
        /// Gets or sets the acceleration value for this
        /// movement
        /// </summary>
        int Acceleration { get; set; }

		/// <summary>
        /// Gets or sets the calibration offset for this movement. Calibration
        /// offset positions the zero of the instrument at a physical position
        /// matching zero. If the offset is positive, the axis stops are not
        /// reach. Negative numbers will force mechanics to reach stop earlier
        /// than having a zero offset calibration.
		/// </summary>
        int CalibrationOffset { get; set; }

        /// <summary>
        /// Gets the sample plate holder's step size in millimeters. For example, a value of 0.5
        /// tells that after pulsing the motor 100 steps, the tray will have advanced 50mm.
        /// </summary>
        double StepSizeInMm { get; }
	}
}
