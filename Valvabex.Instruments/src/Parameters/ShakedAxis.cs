using System;

using Valvabex.Communication.Structures;
using Valvabex.Generics;
using Valvabex.Generics.Attributes;

namespace Valvabex.Instruments.Parameters
{
    /// <summary>
    /// Keeps an axis designation for its association to shake movement.
    /// Shake movement is assumed as a symmetric movement.
    /// </summary>
    [Contains( Key = "ID", Type = typeof( Int32 ))]
    [Contains( Key = "StartPosition", Type = typeof( Int32 ))]
    [Contains( Key = "EndPosition", Type = typeof( Int32 ))]
    [Contains( Key = "StepCoefficient", Type = typeof( Double ), Optional = true )]
    public class ShakedAxis: ParameterList
    {
        #region Construction
        /// <summary>
        /// Empty axis, used before its keys are added.
        /// </summary>
        public ShakedAxis(){}

        /// <summary>
        /// Constructs a ShakedAxis object  similar to ParameterList
        /// </summary>
        /// <param name="ID">ID for the axis shaking control</param>
        /// <param name="StartPosition">Origin of shaking movement</param>
        /// <param name="EndPosition">End of shaking movement</param>
        public ShakedAxis( Int32 ID, Int32 StartPosition, Int32 EndPosition )
        {
            // StartPosition and EndPosition set the shake stroke; their order does not matter to
            // the estimates, which use the absolute difference.
            this.Add( new Parameter() {Name = "ID", Value = ID });
            this.Add( new Parameter() {Name = "StartPosition", Value = StartPosition });
            this.Add( new Parameter() {Name = "EndPosition", Value = EndPosition });

            Validate();
        }

        /// <summary>
        /// Constructs a ShakedAxis and additionally sets the StepCoefficient for 
        /// speed calculations.
        /// </summary>
        /// <param name="ID">ID for the axis shaking control</param>
        /// <param name="StartPosition">Origin of shaking movement</param>
        /// <param name="EndPosition">End of shaking movement</param>
        /// <param name="StepCoefficient">Axis step coefficient to calculate speed of displacement</param>
        public ShakedAxis( Int32 ID, Int32 StartPosition, Int32 EndPosition,
            Double StepCoefficient ): this( ID, StartPosition, EndPosition)
        {
            // AddOrReplace rather than Add, so the value may already be present.
            this.AddOrReplace( new Parameter() {Name = "StepCoefficient", Value = StepCoefficient });

            Validate();
        }
        #endregion

        #region Internal API

        /// <summary>
        /// Estimates the speed to match cycleCount/time for the axis being positioned
        /// from the Start to End positions such that Start -> End -> Start
        /// is a cycle.
        /// </summary>
        internal Int32 EstimateSpeed( Int32 cycleCount, Double time )
        {
            // EstimateSpeed reads StepCoefficient, which is optional; callers must ensure it
            // exists first.
            Validate();
            
            // One cycle goes Start to End and back, so the travel is twice the stroke: 0 to 500
            // gives 1000.
            var axisTravel = Math.Abs( this[ "StartPosition" ].AsInt - this[ "EndPosition" ].AsInt ) * 2;
            // Example: travel 1000, 10 cycles, coefficient 2, time 5 gives 1000*10/2/5 = 1000.
            // Time 0 gives infinity, which does not give a usable speed after the cast.
            var speed = (Int32) ( axisTravel * cycleCount / this[ "StepCoefficient" ].AsDouble / time );
            
            return speed;
        }

        /// <summary>
        /// Estimate the time to match cycleCount/speed for the axis being positioned
        /// from the Start to End positions such that Start -> End -> Start
        /// is a cycle.
        /// </summary>
        internal Int32 EstimateTime( Int32 cycleCount, Double speed )
        {
            Validate();

            var axisTravel = Math.Abs( this[ "StartPosition" ].AsInt - this[ "EndPosition" ].AsInt ) * 2;
            // Fixed scale factor applied to travel*cycles/speed.
            const Int32 StepsPerMs = 25000;
            // Example: travel 1000, 2 cycles, speed 50000 gives 25000*1000*2/50000 = 1000. A speed
            // of 0 yields infinity.
            var time = (Double) StepsPerMs * axisTravel *cycleCount / speed;

            return (Int32) time;
        }
        #endregion
    }
}
