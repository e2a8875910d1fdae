using System;

namespace Valvabex.Instruments
{
    /// <summary>
    /// Represetns the options available for reaction to a stalled motor, typically caused by an obstruction hampering it's otherwise normal forward movement
    /// </summary>
    public enum StallReactionLevel
    {
        /// <summary>
        /// Do not take responsibility for Motor-Stall reactions. These will have to be monitored through other means
        /// </summary>
        Disable,
        /// <summary>
        /// Raise and respond to Motor-Stall events only, allowing adjustments to your state
        /// </summary>
        Event,
        /// <summary>
        /// In addition to responding to Motor-Stall events, raise a command failure exception that should propagate to higher level layers
        /// </summary>
        Exception,
        /// <summary>
        /// The lower reaction: an event only
        /// </summary>
        Low = Event,
        /// <summary>
        /// Move the axis back to its home position
        /// </summary>
        MoveToHome = 3,
        /// <summary>
        /// The encoder's reading is taken as definitive
        /// </summary>
        SREncoderDefinitive = 4,
    }
}
