using System;
using Valvabex.Generics;

namespace Valvabex.Instruments
{
    /// <summary>
    /// An object that will provide shaking capabilities.
    /// </summary>
    public interface IShake: IComponent, IInitializable, IUsageTimeMetrics
    {
        /// <summary>
        /// Will shake the DeWax between given positions to the specific
        /// ranges for a number of cycles.
        /// </summary>
        /// <param name="RangeTop">Range top in steps</param>
        /// <param name="RangeBottom">Range bottom in steps</param>
        /// <param name="Cycles">Count of cycles to put in shaking</param>
        /// <param name="Speed">Speed to reach target within range</param>
        void Shake( Double RangeTop, Double RangeBottom, Int32 Cycles, Double Speed );

        /// <summary>
        /// Will shake the DeWax between given positions to the specific
        /// ranges for a given frequency in a given time span
        /// </summary>
        /// <param name="RangeTop">Range top in steps</param>
        /// <param name="RangeBottom">Range bottom in steps</param>
        /// <param name="Frequency">Frequency in c/s, to reach target within range</param>
        /// <param name="Time">Period of time to execute shaking over</param>
        void Shake( 
            Double RangeTop, Double RangeBottom, 
            Double Frequency, TimeSpan Time );

        /// <summary>
        /// Will use the ambient position to execute shaking
        /// </summary>
        /// <param name="Delta">Distance in steps</param>
        /// <param name="Cycles">Count of cycles to put in shaking</param>
        /// <param name="Speed">Speed to reach target within range</param>
        void Shake( Double Delta, Int32 Cycles, Double Speed );

        /// <summary>
        /// Will use the ambient position to execute shaking
        /// </summary>
        /// <param name="frequency">Frequency in c/s to shake</param>
        /// <param name="Time">Period of time to execute shaking over</param>
        /// <param name="Delta">Distance in steps, optional.
        /// if not specified, estimation of speed from step size is used.
        /// to position controller</param>
        void Shake( Double frequency, TimeSpan Time, Double Delta = 0 );
    }
}
