using System;
using Valvabex.Generics;

namespace Valvabex.Instruments
{
    /// <summary>
    /// An object that will provide shaking capabilities.
    /// </summary>
    public interface IShakeOrbital : IComponent, IInitializable, IUsageTimeMetrics
    {
        /// <summary>
        /// Will shake the orbital shaker for the given time and RPM.
        /// </summary>
        /// <param name="Time">ShakerTime in milliseconds.</param>
        /// <param name="RPM">Shaking speed in RPM</param>
        /// <param name="Direction">Shake direction, clock wise or counterclockwise</param>
        /// <param name="leftRightAmplitude">
        /// Is the width of orbital in the left-right direction.
        /// So, value of 60 degrees corresponds to 120-degree (cross-diameter) circle about the central 0-degree position. 
        /// The [OMEGASP-9H10] plate will be shaken within the more limited physical range 
        /// of +/-53 degrees (811 steps, 0.379370 inches, 9.63828mm) to avoid mechanical crash.
        /// Default 0 (no shake).
        ///</param>
        /// <param name="inOutAmplitude">
        /// Is the width of orbital in the in-out direction.
        /// So, value of 60 degrees corresponds to 120-degree (cross-diameter) circle about the central 0-degree position. 
        /// The [OMEGASP-9H10] plate will be shaken within the more limited physical range 
        /// of +/-53 degrees (811 steps, 0.379370 inches, 9.63828mm) to avoid mechanical crash.
        /// Default 0 (no shake).
        ///</param>
        void Shake( 
            Int32 Time, 
            Int32 RPM,
            OrbitalShakeDirection Direction = OrbitalShakeDirection.Clockwise,
            Int32 leftRightAmplitude = 0,
            Int32 inOutAmplitude = 0 );
    }
}
