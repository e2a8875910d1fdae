using System;

using Valvabex.Generics;
using Valvabex.Generics.Attributes;

namespace Valvabex.Instruments.Parameters
{
    /// <summary>
    /// Keeps a shake definition for its execution.
    /// </summary>
    [Contains( Key = "Acceleration", Type = typeof( UInt32 ), Optional = true )]
    [Contains( Key = "Cycles", Type = typeof( UInt32 ), Optional = true )]
    [Contains( Key = "Frequency", Type = typeof( Double ), Optional = true )]
    [Contains( Key = "Speed", Type = typeof( Int32 ), Optional = true )]
    [Contains( Key = "Time", Type = typeof( TimeSpan ), Optional = true )]
    public class Shake: ParameterList
    {
        #region Construction
        /// <summary>
        /// Empty definition; its Type is Unknown until the keys are added.
        /// </summary>
        public Shake(){}

        /// <summary>
        /// Constructs a ParameterList to keep the ShakeDefinition
        /// </summary>
        /// <param name="Cycles">How many cycles to execute control</param>
        /// <param name="Speed">The speed of movement</param>
        public Shake( Int32 Cycles, Int32 Speed )
        {
            // A negative Cycles value wraps when cast to UInt32.
            this.Add( new Parameter() {Name = "Cycles", Value = (UInt32) Cycles });
            this.Add( new Parameter() {Name = "Speed", Value = Speed });
        }

        /// <summary>
        /// Constructs a ParameterList to keep the ShakeDefinition
        /// </summary>
        /// <param name="Frequency">How many cycles per second to execute control</param>
        /// <param name="Time">For how long should cycling be done</param>
        public Shake( Double Frequency, TimeSpan Time ): this()
        {
            // A frequency of 0 or a zero Time gives zero cycles when the command is built.
            this.Add( new Parameter() {Name = "Frequency", Value = Frequency });
            this.Add( new Parameter() {Name = "Time", Value = Time });
        }
        #endregion

        #region Public API
        /// <summary>
        /// An enumeration to present all available types of ShakeControl
        /// </summary>
        public enum ShakeType
        {
            /// <summary>
            /// A shaking control could not be determined from <see cref="ParameterList"/>
            /// </summary>
            Unknown = 0x00,
            /// <summary>
            /// The shake control is defined by Cycles and Speed. Time will depend on acceleration and distance.
            /// </summary>
            ByCyclesAndSpeed = 0x01,
            /// <summary>
            /// The shake control is defined by Frequency and Time. Cycles will depend on Time, exact.
            /// Speed will depend on distance, acceleration and time. If shaking axes will not fit, instrument
            /// will issue an execption.
            /// </summary>
            ByFrequencyAndTime = 0x02
        }

        /// <summary>
        /// Tells shake control requested behavior based on how 
        /// is defined
        /// </summary>
        public ShakeType Type
        {
            get
            {
                // Cycles and Speed win when both key pairs are present.
                if( this.ContainsKey( "Cycles" ) &&
                    this.ContainsKey( "Speed" ))
                { return ShakeType.ByCyclesAndSpeed; }

                if( this.ContainsKey( "Frequency" ) &&
                    this.ContainsKey( "Time" ))
                { return ShakeType.ByFrequencyAndTime; }

                // Unknown makes ShakeParameters.ToString throw NotSupportedException.
                return ShakeType.Unknown;
            }
        }
        #endregion
    }
}
