/*
 * Builds the instrument's default run-time parameter set. The constructor registers each named
 * value once through AddAsParameter: motion limits per axis, step sizes, port numbers, sensor
 * settings, UV lamp limits, tray well positions and a speed-to-current table. Values are later
 * read by name, as AresProperties does with the three reference positions, so renaming a key
 * breaks those lookups. GetCurrentTable turns axis and speed-level enums into strings and
 * serializes a nested array, so the whole table fits in one parameter value.
 */
namespace Valvabex.Instruments.Ares
{
    using Communication;
    using static Communication.Structures.SetCurrent;
    using Generics;
    /// <summary>
    /// Initial run-time values.
    /// </summary>
    public class AresDefaultProperties : ParameterList
    {
        /// <summary>
        /// ctr
        /// </summary>
        public AresDefaultProperties()
        {
            //tray
            AddAsParameter("DefaultTraySpeed", 15000); // in steps/sec
            AddAsParameter("DefaultTrayAcceleration", 3);
            AddAsParameter("DefaultTrayReferencePosition", 1143); 
            // The byte cast stores the margin as a byte rather than an int, unlike its neighbours;
            // the three other margins below do the same.
            AddAsParameter("DefaultTrayReferenceErrorMargin", (byte)3);
            AddAsParameter("DefaultTrayReferenceUnderrunPosition", 13);

            //plunger
            AddAsParameter("DefaultPlungerBarSpeed", 5000);
            AddAsParameter("DefaultPlungerBarAcceleration", 7);
            AddAsParameter("DefaultPlungerBarReferencePosition", 38);    
            AddAsParameter("DefaultPlungerBarReferenceErrorMargin", (byte)3);
            AddAsParameter("DefaultPlungerBarReferenceUnderrunPosition", 7);

            //magnet
            AddAsParameter("DefaultMagnetBarSpeed", 5000);
            AddAsParameter("DefaultMagnetBarAcceleration", 7);            
            AddAsParameter("DefaultMagnetBarReferencePosition", 38);     
            AddAsParameter("DefaultMagnetBarReferenceErrorMargin", (byte)3);
            AddAsParameter("DefaultMagnetBarReferenceUnderrunPosition", 7);
            // The only signed default among the axis settings; it is negative while the reference
            // positions are positive.
            AddAsParameter("DefaultMagnetBarCalibrationOffset", -10);

            //physical properties
            AddAsParameter("StepSizeHorizontalInMm", 0.025);
            AddAsParameter("StepSizeVerticalInMm", 0.05);
      
            
            //defaults for port numbers
            AddAsParameter("PortNumberUV", 1);
            AddAsParameter("PortNumberPowerLed", 1);
            AddAsParameter("PortNumberVisionLight", 1);
            AddAsParameter("PortNumberIndicatorLED", 1);
            AddAsParameter("PortNumberHeater", 2);
            AddAsParameter("PortNumberSecondHeater", 11);
            AddAsParameter("PortNumberStepperOptoInterrupter", 3);
            AddAsParameter("PortNumberDoorOptoInterrupter", 4);
            AddAsParameter("PortNumberTouchSensor", 5);  
            
            AddAsParameter("TempSensorCoefficient", 10); 
            AddAsParameter("TempDACDivider", 2);

            AddAsParameter("TrayStepperOptoInterrupterBit", 3);
            //defaults according to System Headers
            AddAsParameter("PlungerPickUpLocation", 1163);// odd/even needs subtraction
            AddAsParameter("PlungerStepperOptoInterrupterBit", 1);
            AddAsParameter("PlungerApertureOffset", 599);
            AddAsParameter("PlungerEngageAdjustment", 35);
            AddAsParameter("PlungerTapCartridgeSteps", 1280); // odd/even needs subtraction
            AddAsParameter("PlungerTapLocation", 1069); // odd/even needs subtraction
            AddAsParameter("PlungerTapAllowedStepLoss", 26);
            AddAsParameter("PlungerTapCartridgeAllowedStepLoss", 13);
            AddAsParameter("PlungerBarHomeLocationInSteps", 0);    // odd/even needs subtraction
            AddAsParameter("PlungerTapElutionTubesLocationMm", 53.5); 
            
            //defaults according to System Headers
            AddAsParameter("MagnetStepperOptoInterrupterBit", 2);
            
            // The literal 290.0 makes this a double, unlike the integer step counts; millimetre
            // settings stay in floating point.
            AddAsParameter("TrayDoorOpenLocationMm", 290.0);
            AddAsParameter("TrayMaxInternalTravelLocationMm", 105.0);

            AddAsParameter("TrayInitializeWithoutHomingSteps", 952); //odd/even needs subraction

            AddAsParameter("LowCurrentSpeedThreshold", 5000);

            //UV defaults
            AddAsParameter("UVLampMinMv", 1000);
            AddAsParameter("UVLampMaxMv", 1600);
            AddAsParameter("DefaultStepLossThresholdTray", 46);
            AddAsParameter("DefaultStepLossThresholdPlungerBar", 32);
            AddAsParameter("DefaultStepLossThresholdMagnetBar", 32);
      
            //These are the gains to account for vibrator motor speed variations within the Horizontal Motion
            AddAsParameter("HorizontalMotionSpeedGain", 0.69);

            //These are the gains to account for vibrator motor speed variations within the Vertical Motion
            AddAsParameter("VerticalMotionSpeedGain", 0.69);

            //machine vision reference positions tolerance
            AddAsParameter("MachineVisionRefPositionsTolerance", 10);

            // Stored as one parameter holding the whole int array of nine positions, descending,
            // with a negative last entry.
            AddAsParameter("TrayWellLocations", new int[] { 
                 4165,
                 3585,
                 3185,
                 2785,
                 2385,
                 1985,
                 1585,
                 1185,
                -34});

            AddAsParameter("TraySpeedDuringDoorOperation", 10000);

            // Written as 0.0 so the stored value is a double, not an int zero.
            AddAsParameter("MachineVisionTrayOffset", 0.0);

            AddAsParameter("PortNumberMVOnOff", 12);

            // The table is stored as a JSON string, not as the nested array itself.
            AddAsParameter("CurrentTable", GetCurrentTable());
            
        }

        /// <summary>
        /// Produces one row per axis: the axis number, then one or more bands of lower speed, upper
        /// speed and level name.
        /// </summary>
        private static string GetCurrentTable()
        {
            // The "D" format writes the enum's numeric value as a decimal string, so an axis of
            // value 2 becomes "2", not its name.
            string plungerBar = AresAxes.PlungerBar.ToString("D");
            string magnetBar = AresAxes.MagnetBar.ToString("D");
            string tray = AresAxes.Tray.ToString("D");

            // Plain ToString gives the Level member name, such as Speed_0, so the table holds
            // names while axes hold numbers.
            string level1 = Level.Speed_0.ToString();
            string level7 = Level.Speed_1500to5000.ToString();
            string level8 = Level.Speed_5000to20000.ToString();
            string level9 = Level.Speed_20000.ToString();
            string level12 = Level.Speed_Around30000.ToString();

            // Plunger and magnet bars share four bands: 0-1500, 1500-5000, 5000-20000 and
            // 20000-30000. The tray has the single band 0-5000, mapped to level1.
            var table = new object[][]
            {
                new object[] { plungerBar, new[] { "0","1500",level7 }, new[] { "1500","5000",level8 }, new[] { "5000","20000", level9 }, new[] { "20000","30000",level12 } },
                new object[] { magnetBar, new[] { "0", "1500", level7, }, new[] { "1500", "5000", level8, }, new[] { "5000", "20000", level9, }, new[] { "20000", "30000", level12, } },
                new object[] { tray, new[] { "0", "5000", level1, } }
            };

            // Serializing the jagged object array lets the mixed strings and string arrays travel
            // as one parameter value.
            return Serialization.ToJSON(table);
        }
    }
}
