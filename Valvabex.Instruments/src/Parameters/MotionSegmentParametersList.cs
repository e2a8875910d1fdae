using System;
using System.Collections.Generic;

using Valvabex.Generics;
using Valvabex.Generics.Attributes;

namespace Valvabex.Instruments.Parameters
{
    /// <summary>
    /// Defines a collection of MotionSegmentParameters
    /// object to be issued simultaneously to a controller
    /// </summary>
    public class MotionSegmentParametersList: List<MotionSegmentParameters>, IValidate
    {
        #region Public API

        /// <summary>
        /// Allows to determine if the segments in this collection
        /// are issued one after the other, by their axis ID
        /// </summary>
        public Boolean IsSequential
        {
            get; set;
        }

        /// <summary>
        /// Performs the same function as <see cref="MotionSegmentParameters.ToString"/>
        /// </summary>
        /// <returns>One or more motion segments strings "mA:B:C" appended in syntax
        /// for a motion controller</returns>
        public override string ToString()
        {
            // An empty list yields the default object string rather than a command.
            if( this.Count == 0 )
            { return base.ToString(); }

            // Every segment is checked before any command text is built.
            Validate();

            string OPs = String.Empty;
            
            if( this.IsSequential == true )
            {
                // Sequential mode issues each segment with its own "mC" trigger, whose value is
                // the bit for that axis; axis 3 gives "mC8".
                foreach( MotionSegmentParameters v in this )
                {
                    OPs += v.ToString();
                    OPs += "mC";
                    // The shift has no guard on the axis ID; IDs above 30 do not give a usable
                    // bit.
                    OPs += ( 1 << v[ "ID" ].AsInt );
                }
            }
            else
            {
                // Simultaneous mode ORs the axis bits into one trigger; axes 0 and 2 give "mC5".
                Int32 MotorsTogether = 0;

                foreach( MotionSegmentParameters v in this )
                {
                    // Adding works like OR only while IDs are distinct; a repeated ID corrupts the
                    // mask. Convert.ToInt16 throws for IDs of 15 and above.
                    MotorsTogether += Convert.ToInt16( 1 << v[ "ID" ].AsInt );
                    OPs += v.ToString();
                }

                // One trigger at the end starts all listed axes together.
                OPs += "mC" + MotorsTogether;
            }

            return OPs;
        }

        /// <summary>
        /// Validation to evaluate this object fitness
        /// <see cref="IValidate"/>
        /// </summary>
        public void Validate()
        {
            // Delegates to each segment; an empty list always passes.
            foreach( MotionSegmentParameters v in this )
            {
                v.Validate();
            }
        }
        #endregion
    }
}
