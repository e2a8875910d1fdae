using System;

namespace Valvabex.Instruments
{
    /// <summary>
    /// Represents an entity that moves on space to an absolute position
    /// </summary>
    public interface IMovementAbsolute
    {
        /// <summary>
        /// Will move to a location precise moving 
        /// to an absolute position. Will not wait for movement to cease.
        /// </summary>
        /// <param name="Location">A location to move to.</param>
        void MoveTo( Double Location );

        /// <summary>
        /// Will move to a location precise moving
        /// to an absolute position at a specific speed. Will not wait for movement to cease.
        /// </summary>
        /// <param name="Location">A location to move to.</param>
        /// <param name="MaxSpeed">A speed to target for this movement</param>
        void MoveTo( Double Location, Double MaxSpeed );
    }

    /// <summary>
    /// Represents an entity that moves on space to a delta of its current position
    /// </summary>
    public interface IMovementRelative
    {
        /// <summary>
        /// Will move the sample plate holder in relative terms. Will not wait for movement to cease.
        /// </summary>
        /// <param name="Delta">The amount to be moved in millimiters</param>
        void MoveBy( Double Delta );

        /// <summary>
        /// Will move the sample plate holder in relative terms. Will not wait for movement to cease.
        /// </summary>
        /// <param name="Delta">The amount to move in millimiters</param>
        /// <param name="MaxSpeed">The maximum speed to allocate for this movement</param>
        void MoveBy( Double Delta, Double MaxSpeed );
    }
}
