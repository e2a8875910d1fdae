using System;
using System.Collections.Generic;

using Valvabex.Generics;
using Valvabex.Generics.Attributes;
using Valvabex.Generics.Business;
using Valvabex.Instruments;
using Valvabex.Instruments.Parameters;
using Valvabex.Communication.Structures;

namespace Valvabex.Instruments
{
    /// <summary>
    /// Footprint for an instrument component reponsible
    /// with motion control. NB: A motion controller should
    /// be validated before use.
    /// </summary>
    public interface IMotionController: IValidate, IEventSub, IComponent, IInitializable
	{
        /// <summary>
        /// Will abort the current movement on motion controller
        /// </summary>
        void Abort();

        /// <summary>
        /// Will fetch the axis information from motion controller
        /// in an AxisInfoParameters list
        /// </summary>
        /// <param name="Id">The ID of the axis</param>
        /// <returns>A list of parameters for the axes</returns>
        AxisParameters GetAxisInfo( Int32 Id );

        /// <summary>
        /// Will move a given axis by Steps with an option to overwrite speed for this movement
        /// </summary>
        /// <param name="Id">The axis ID</param>
        /// <param name="Steps">Steps to move in axis.</param>
        /// <param name="Speed">The speed at which to move, zero should indicate to use default
        /// for movement</param>
        void MoveBy( Int32 Id, Int32 Steps, Int32 Speed = 0 );

        /// <summary>
        /// Will execute movement to home position needed for an axis
        /// </summary>
        /// <param name="Id">The id of the axis</param>
        /// <param name="Speed">The speed at which to move, zero should indicate to use default
        /// for movement</param>
        void MoveHome( Int32 Id, Int32 Speed = 0 );
        /// <summary>
        /// Will perform a movement of the axes defined in MotionSegmentCollectionList
        /// method.
        /// </summary>
        /// <param name="MotionSegments">A collection of motion segment to be performed upon the
        /// axes</param>
        void MoveMulti( MotionSegmentParametersList MotionSegments );

        /// <summary>
        /// Moves an axis, annotated in a motion parameters object to that movement
        /// </summary>
        /// <param name="Motion">A motion parameters object collecting the info</param>
        void MoveTo( MotionSegmentParameters Motion );

        /// <summary>
        /// Will move axis for <paramref name="Id"/> to position Steps with an option to overwrite speed
        /// for said movement
        /// </summary>
        /// <param name="Id">The axis ID</param>
        /// <param name="Steps">The target steps to move axis to</param>
        /// <param name="Speed">The speed at which to move, zero should indicate to use default
        /// for movement</param>
        void MoveTo( Int32 Id, Int32 Steps, Int32 Speed = 0 );

		/// <summary>
		/// Will move axis that towards targetPos from currentPos without resetting the controlling axis - still accurate.
		/// The MoveTo command will convert the current position to zero before commence movement.
		/// </summary>
		/// <param name="id">The axis ID</param>
		/// <param name="currentPos">the current position of the axis in question</param>
		/// <param name="targetPos">The target steps to move axis to</param>
		/// <param name="speed">The speed at which to move, zero should indicate to use default
		/// for movement</param>
		void MoveFromTo(int id, int currentPos, int targetPos, int speed);

        /// <summary>
        /// Will change the acceleration of a movement for the axis
        /// </summary>
        /// <param name="Id">The axis.</param>
        /// <param name="AccelerationValue">The new acceleration value</param>
        void SetAcceleration( Int32 Id, Int32 AccelerationValue );

        /// <summary>
        /// Will change the reference point to monitor from now on
        /// </summary>
        /// <param name="Id">The axis.</param>
        /// <param name="ReferencePointValue">The reference point</param>
        void SetReferencePoint( Int32 Id, Int32 ReferencePointValue );

        /// <summary>
        /// Will set an underrun warning/error to the threshold selected 
        /// </summary>
        /// <param name="Id">The axis.</param>
        /// <param name="UnderrunThresholdValue">The threshold</param>
        void SetUnderrunThreshold( Int32 Id, Int32 UnderrunThresholdValue );

        /// <summary>
        /// Will shake axis/axes in a certain position
        /// <see cref="ShakeParameters"/> for explanation of possible behavior
        /// </summary>
        /// <param name="Shake">Parameters to use for the shake control</param>
        void Shake( ShakeParameters Shake );

        /// <summary>
        /// Shakes the orbital shaker with the given parameters.
        /// </summary>
        /// <param name="orbitalShake">
        /// Orbital shake parameters. Specify duration and speed.
        /// </param>
        void ShakeOrbital( OrbitalShakeParameters orbitalShake );

        /// <summary>
        /// Defines the current levels for the instrument to
        /// be used while executing motion
        /// </summary>
        CurrentLevels CurrentLevelSettings
        {
            get;
        }

        /// <summary>
        /// Returns the custom level being set by the user when <see cref="CurrentLevelSettings"/>
        /// returns <see cref="CurrentLevels.Custom"/>. Can also be set associated
        /// with <see cref="CurrentLevelSettings"/> getter and setter.
        /// </summary>
        Int32 CustomCurrent
        {
            // Used only when CurrentLevelSettings is Custom.
            get;
            set;
        }

        /// <summary>
        /// Defines the settings for an axis: IdAxis -> CurrentLevel
        /// Firmware resets this value upon reset or NVS after receiving
        /// a reset command.
        /// </summary>
        Dictionary<Int32, Int32> CurrentPerAxis 
        { 
            // Maps axis ID to its current level; firmware resets this after a reset command.
            get;
            set;
        }

        /// <summary>
        /// Returns data related to motion control events fired,
        /// window of time to consider and others.
        /// </summary>
        /// <value>The accessor to the cached channel.</value>
        MotionControllerCache CachedChannel
        {
            // Cached motion events and the time window they cover.
            get;
        }

        /// <summary>
        /// Sets the encoder parameter.
        /// </summary>
        /// <param name="Id">ID of the axis</param>
        /// <param name="label">ON or OFF, as 1 or 0</param>
        /// <param name="stallReactionLevel">The stall reaction level.</param>
        /// <param name="driftReactionLevel">The drift reaction level.</param>
        /// <param name="direction">The direction.</param>
        void SetEncoderParameter( 
            Int32 Id,
            Int32 label,
            StallReactionLevel stallReactionLevel,
            DriftReactionLevel driftReactionLevel,
            Int32 direction );

        /// <summary>
        /// Get or set this flag to determine if the instrument
        /// measures the encoder movement or not.
        /// </summary>
        Boolean IsEncoderError
        {
            // Toggles whether encoder movement is monitored.
            get; set;
        }

        /// <summary>
        /// Will correct the coordinate state of the instrument in firmware
        /// for given axis without reading current position
        /// </summary>
        void CorrectEncoderCoordinateWithoutReadingInfo();

        /// <summary>
        /// Gets or sets the axis Ids.
        /// </summary>
        /// <value>The axis Ids.</value>
        Int32[] AxisIDs { get; set; }
	}
}
