using Valvabex.Generics;
using Valvabex.Generics.Attributes;
using Valvabex.Communication.Structures;

namespace Valvabex.Instruments.Parameters
{
    /// <summary>
    /// Defines what is and how can be mentioned an axis
    /// Expands from <see cref="MotionParameters"/>
    /// </summary>
    [Contains( Key = "ID" , Type = typeof( int ))]
    [Contains( Key = "ReferencePosition" , Type = typeof( int ))]
    [Contains( Key = "CurrentPosition" , Type = typeof( int ))]
    [Contains( Key = "Speed" , Type = typeof( int ))]
    [Contains( Key = "Acceleration" , Type = typeof( int ))]
    [Contains( Key = "TargetPosition" , Type = typeof( int ))]
    public class AxisParameters: MotionParameters
    {
        /// <summary>
        /// Axis are defined by their IDs.
        /// This helper method provides a descriptor that 
        /// MotionController can use as a return value for IMotion.GetAxisInfo
        /// </summary>
        /// <param name="Id">ID of the axis being defined</param>
        /// <returns>A predefined AxisParameters instance</returns>
        public static AxisParameters Default( int Id )
        {
            // Only ID and CurrentPosition are filled here; the other keys declared on the class
            // are left absent, so callers reading Speed or ReferencePosition must check for them
            // first.
            return new AxisParameters()
            {
                new Parameter() { Name = "ID", Value = Id },
                new Parameter() { Name = "CurrentPosition", Value = 0 }
            };
        }
    }
}
