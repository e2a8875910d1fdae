using System;
using Valvabex.Generics.Business.DataAcquisition;

namespace Valvabex.Instruments
{
    /// <summary>
    /// A base class for components that employ use the PositionMap
    /// concept.
    /// </summary>
	public interface IMovementMap
	{
        /// <summary>
        /// A map to handle location from reference information
        /// to physical location
        /// </summary>
        PositionMap PositionMap
        {
            // Maps position names such as well_1 to well_96 onto physical locations.
            get;
        }

        /// <summary>
        /// Will move to a given position as defined in PositionMap
        /// </summary>
        /// <param name="positionID">The position ID, well_XX where XX is [1-96]</param>
        /// <param name="maxSpeed">The speed for movement, enumerated in IMovementInfo</param>
        void MoveTo( String positionID, Double maxSpeed );

        /// <summary>
        /// Will move to a given position as defined in PositionMap
        /// </summary>
        /// <param name="positionID">The position ID, well_XX where XX is [1-96]</param>
        void MoveTo( String positionID );
	}
}
