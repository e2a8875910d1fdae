using System;
using System.Collections.Generic;

using Valvabex.Communication.Structures;
using Valvabex.Generics;
using Valvabex.Generics.Attributes;

namespace Valvabex.Instruments.Parameters
{
    /// <summary>
    /// Defines a shake control description for operations described
    /// in <see cref="Shake"/>
    /// </summary>
    [Contains( Key = "Shake", Type = typeof( Shake ) )]
    [Contains( Key = "ShakedAxes", Type = typeof( List<ShakedAxis> ) )]
    public class ShakeParameters: ParameterList
    {
        /// <summary>
        /// Instantiates a new ShakeParameters structure from
        /// a shake control and a list of axes to shake
        /// </summary>
        /// <param name="ShakeDefinition">A shake control definition</param>
        /// <param name="ShakedAxes">A list of axes to shake</param>
        public ShakeParameters( Shake ShakeDefinition, List<ShakedAxis> ShakedAxes )
        {
            // Both keys are required by the class attributes, so Validate runs once both are in.
            this.Add( new Parameter() {Name = "Shake", Value = ShakeDefinition });
            this.Add( new Parameter() {Name = "ShakedAxes", Value = ShakedAxes });
            Validate();
        }

        /// <summary>
        /// Will convert ShakeParameters to be used by a motion controller which
        /// will be a command string of the form of {Start0mCn Start1mCn End1mCn End0mCn}mCsAc
        /// where C stands for cycle, n is the indexed axis ID, m is motor ID for command segmentation
        /// given that multiple movement commands can be submitted simultaneously and s could be
        /// an indicator for a forced speed (high speed calculation shouldn't exceed 1:500 ms for
        /// firmware command parsing and execution or instrument will fail.
        /// </summary>
        /// <returns>A motion controller parseable string</returns>
        public override string ToString()
        {
            // An empty list yields the default object string.
            if( this.Count == 0 )
            { return base.ToString(); }

            Validate();
            Int32 AxesIndex = 0;
            String Start = String.Empty;
            String End = String.Empty;

            // Both values are read back with their stored types; a wrong type fails here.
            Shake ShakeDefinition = this["Shake"].AsTypeOf<Shake>();
            var shakedAxes = this["ShakedAxes"].AsTypeOf<List<ShakedAxis>>();
            
            switch( ShakeDefinition.Type )
            {
                case Shake.ShakeType.ByCyclesAndSpeed:
                {
                    // Each axis's bit goes into one trigger mask; the speed comes only from the
                    // Start move, and the End move reuses it.
                    foreach( ShakedAxis sa in shakedAxes )
                    {
                        // Convert.ToInt16 throws for axis IDs of 15 and above; duplicate IDs
                        // corrupt the mask.
                        AxesIndex += Convert.ToInt16( 1 << sa["ID"].AsInt );
                        
                        var startMv = new Motion( new MotionParameters(
                            sa[ "StartPosition" ].AsInt, 
                            ShakeDefinition[ "Speed" ].AsInt ), sa[ "ID" ].AsInt, false );
                        
                        var endMv = new Motion( new MotionParameters(
                            sa[ "EndPosition" ].AsInt ), sa[ "ID" ].AsInt, false );

                        Start += startMv.sq0;
                        End += endMv.sq0;
                    }
                    
                    // Layout is "{" start moves "mC"mask end moves "mC"mask "}" "A"cycles; for
                    // axis 1 the mask is 2.
                    return "{" + Start + "mC" + AxesIndex + End + "mC" + AxesIndex + "}" + "A" + ShakeDefinition[ "Cycles" ].AsInt;
                }
                case Shake.ShakeType.ByFrequencyAndTime:
                {
                    // Time is converted to seconds: 1500 ms gives 1.5.
                    var t = ShakeDefinition[ "Time" ].AsValueTypeOf<TimeSpan>().TotalMilliseconds / 1000;
                    // Cycles are truncated: 3 Hz for 1.5 s gives 4.5, so 4 cycles.
                    var c = (Int32) ( ShakeDefinition[ "Frequency" ].AsDouble * t );

                    foreach( ShakedAxis sa in shakedAxes )
                    {
                        // Without StepCoefficient no speed can be estimated, so the axis is
                        // rejected before any text is built for it.
                        if( !sa.ContainsKey( "StepCoefficient" ) )
                        { 
                            throw new ArgumentException( 
                                String.Format( "Axis {0} is missing the 'StepCoefficient' parameter to correctly implement this shake request",
                                    sa[ "ID" ].AsInt ));
                        }

                        // The speed uses the truncated cycle count but the full time, so it is
                        // slightly lower than the exact rate.
                        var sp = sa.EstimateSpeed( c, t );

                        AxesIndex += Convert.ToInt16( 1 << sa[ "ID" ].AsInt );
                        var startMv = new Motion( new MotionParameters(
                            sa[ "StartPosition" ].AsInt,
                            sp ), sa[ "ID" ].AsInt, false );

                        var endMv = new Motion( new MotionParameters(
                            sa[ "EndPosition" ].AsInt ), sa[ "ID" ].AsInt, false );

                        Start += startMv.sq0;
                        End += endMv.sq0;
                    }

                    // The same layout as the cycles branch, with the computed cycle count after
                    // "A".
                    return "{" + Start + "mC" + AxesIndex + End + "mC" + AxesIndex + "}" + "A" + c;
                }
            }

            // Reached only for Unknown; the exception is thrown after the switch.
            throw new NotSupportedException( 
                String.Format( "Shake type {0} is not supported", ShakeDefinition.Type ));
        }
    }
}
