using System;

using Valvabex.Generics;
using Valvabex.Generics.Attributes;

using Valvabex.Communication.Structures;

namespace Valvabex.Instruments.Parameters
{
    /// <summary>
    /// Provides a way to describe a motion segment
    /// for a given axis
    /// </summary>
    [Contains( Key = "ID", Type = typeof( Int32 ))]
    [Contains( Key = "SyncDivider", Type = typeof( Byte ), Optional = true )]
    [Contains( Key = "Speed", Type = typeof( Int32 ), Optional = true )]
    [Contains( Key = "TargetPosition", Type = typeof( Int32 ), Optional = true )]
    [Contains( Key = "SpeedChangedPosition", Type = typeof( Int32 ), Optional = true )]
    [Contains( Key = "SpeedChangedTo", Type = typeof( Int32 ), Optional = true )]
    [Contains( Key = "Acceleration", Type = typeof( Int32 ), Optional = true )]
    [Contains( Key = "ReferenceErrorMargin", Type = typeof( Byte ), Optional = true )]
    [Contains( Key = "CurrentPosition", Type = typeof( Int32 ), Optional = true )]
    [Contains( Key = "ReferencePosition", Type = typeof( Int32 ), Optional = true )]
    [Contains( Key = "Control", Type = typeof( Int32 ), Optional = true )]
    [Contains( Key = "Backlash", Type = typeof( Int32 ), Optional = true )]
    public class MotionSegmentParameters: ParameterList
    {
        #region Construction

        /// <summary>
        /// Constructs an empty definition.
        /// </summary>
        public MotionSegmentParameters()
        {}

        /// <summary>
        /// Constructs a definition scoped for an
        /// axis from the information in the syntax of the 
        /// command.
        /// </summary>
        /// <param name="ID">The ID of the axis.</param>
        public MotionSegmentParameters( Int32 ID )
        {
            // ID is always added first; every chained constructor builds on this one.
            this.Add( new Parameter() { Name = "ID", Value = ID});
            // Each constructor validates again after adding its own keys, so a bad value fails at
            // the step that added it.
            Validate();
        }

        /// <summary>
        /// Construct a definition scoped for an
        /// axis from the information in the syntax
        /// of the command.
        /// </summary>
        /// <param name="ID">The ID of the axis.</param>
        /// <param name="TargetPosition">An absolute position that tells 
        /// when should stop motion control.</param>
        public MotionSegmentParameters(
            Int32 ID,
            Int32 TargetPosition ):
            this( ID )
        {
            this.Add( new Parameter() { Name = "TargetPosition", Value = TargetPosition });
            Validate();
        }

        /// <summary>
        /// Construct a definition scoped for an
        /// axis from the information in the syntax
        /// of the command.
        /// </summary>
        /// <param name="ID">The ID of the axis.</param>
        /// <param name="TargetPosition">An absolute position that tells 
        /// when should stop motion control.</param>
        /// <param name="Speed">The speed for the movement.</param>
        public MotionSegmentParameters( 
            Int32 ID, 
            Int32 TargetPosition,
            UInt32 Speed ):
            this( ID, TargetPosition )
        {
            // A zero speed leaves the key absent so the controller uses its default speed.
            if( Speed != 0 )
            {
                // The unsigned speed is cast to Int32 to match the declared key type; values above
                // Int32.MaxValue wrap to negative.
                this.Add( new Parameter() { Name = "Speed", Value = (Int32) Speed });
            }
            Validate();
        }

        /// <summary>
        /// Construct a definition scoped for an
        /// axis from the information in the syntax
        /// of the command.
        /// </summary>
        /// <param name="ID">The ID of the axis.</param>
        /// <param name="TargetPosition">An absolute position that tells 
        /// when should stop motion control.</param>
        /// <param name="Speed">The speed for the movement.</param>
        /// <param name="Acceleration">The acceleration for the movement.</param>
        public MotionSegmentParameters( 
            Int32 ID, 
            Int32 TargetPosition, 
            UInt32 Speed,
            UInt32 Acceleration ):
            this( ID, TargetPosition, Speed )
        {
            // Acceleration is added even when zero, unlike Speed.
            this.Add( new Parameter() { Name = "Acceleration", Value = (Int32) Acceleration });
            Validate();
        }

        /// <summary>
        /// Construct a definition scoped for an
        /// axis from the information in the syntax
        /// of the command.
        /// </summary>
        /// <param name="ID">The ID of the axis.</param>
        /// <param name="TargetPosition">An absolute position that tells 
        /// when should stop motion control.</param>
        /// <param name="Speed">The speed for the movement.</param>
        /// <param name="Acceleration">The acceleration for the movement.</param>
        /// <param name="ReferencePosition">A position that instruments
        /// looks for to mark as an origin for position, until
        /// another reference point is configured</param>
        public MotionSegmentParameters( 
            Int32 ID, 
            Int32 TargetPosition, 
            UInt32 Speed,
            UInt32 Acceleration,
            Int32 ReferencePosition ):
            this( ID, TargetPosition, Speed, Acceleration )
        {
            this.Add( new Parameter() { Name = "ReferencePosition", Value = ReferencePosition});
            Validate();
        }

        #endregion

        #region Public API

        /// <summary>
        /// Will convert the internal definition as a
        /// command started with "&mX" string. To properly
        /// compare against this object, an appended
        /// "mA:B:C" can be used.
        /// </summary>
        /// <returns>String representation of a motion
        /// segment in disguised mode. To be used by a motion
        /// controller only.</returns>
        public override string ToString()
        {
            // The segment is wrapped as MotionParameters and formatted by Motion for this axis ID;
            // the returned OP string is the command text.
            MotionParameters p = new MotionParameters( this );
            Motion m = new Motion( p, this[ "ID" ].AsInt, false );

            return m.sq0;
        }

        #endregion
    }
}
