/*
 * Holds the Ares parameter sets. AresDefaultProperties lists fixed defaults for the three axes,
 * I/O ports, thresholds, tray well positions and a current table. AresProperties seeds the three
 * calibration locations from the reference positions in those defaults. GenerateSignatures joins
 * the three calibration values into one CRC32 calibration signature, so a change in any of them
 * changes the signature.
 */
using Valvabex.Generics;
using Valvabex.Instruments.Ares.Properties;
using Valvabex.Instruments.Parameters;
using Valvabex.Products;

using Valvabex.Communication.Structures.SetCurrent;
using Valvabex.Instruments.Contracts;

namespace Valvabex.Instruments.Ares
{
    /// <summary>
    /// Serialize/deserialize structure to access this product properties.
    /// </summary>
    public class AresProperties : InstrumentParameters
    {
        /// <summary>
        /// Builds instrument properties.
        /// </summary>
        public AresProperties()
        {
            var d = new AresDefaultProperties();

            // The keys must match names added in AresDefaultProperties; with the defaults the
            // three locations are 900, 30 and 30.
            AddAsParameter("TrayCalibrationLocation", d["DefaultTrayReferencePosition"].Value);
            AddAsParameter("PlungerCalibrationLocation", d["DefaultPlungerBarReferencePosition"].Value);
            AddAsParameter("MagnetCalibrationLocation", d["DefaultMagnetBarReferencePosition"].Value);
        }

        public static void GenerateSignatures(ProductProperties SourceProperties,
            ProductSignatures Signatures)
        {
            // The parts are joined as plunger, magnet, tray, separated by dots, so the order
            // matters as well as the values.
            string key = SourceProperties["PlungerCalibrationLocation"].AsString + "." +
                SourceProperties["MagnetCalibrationLocation"].AsString + "." +
                SourceProperties["TrayCalibrationLocation"].AsString;
            Signatures.Calibration = CRC.CRC32.Calculate(key);
        }

    }

    /// <summary>
    /// Deserialize structure.
    /// Use InstrumentProperties to access static values only.
    /// </summary>
    public class AresDefaultProperties : ParameterList
    {
        /// <summary>
        /// Builds a property set. Use this constructor to set values
        /// other than the default property values.
        /// </summary>
        public AresDefaultProperties()
        {

            // Value types are part of the data: error margins are stored as byte, millimetre
            // values as double, and the rest as int.
            AddAsParameter("DefaultTraySpeed", 15000);
            AddAsParameter("DefaultTrayAcceleration", 3);
            AddAsParameter("DefaultTrayReferencePosition", 900);
            AddAsParameter("DefaultTrayReferenceErrorMargin", (byte)2);
            AddAsParameter("DefaultTrayReferenceUnderrunPosition", 10);
            AddAsParameter("DefaultPlungerBarSpeed", 5000);
            AddAsParameter("DefaultPlungerBarAcceleration", 7);
            AddAsParameter("DefaultPlungerBarReferencePosition", 30);
            AddAsParameter("DefaultPlungerBarReferenceErrorMargin", (byte)2);
            AddAsParameter("DefaultPlungerBarReferenceUnderrunPosition", 5);
            AddAsParameter("DefaultMagnetBarSpeed", 5000);
            AddAsParameter("DefaultMagnetBarAcceleration", 7);
            AddAsParameter("DefaultMagnetBarReferencePosition", 30);
            AddAsParameter("DefaultMagnetBarReferenceErrorMargin", (byte)2);
            AddAsParameter("DefaultMagnetBarReferenceUnderrunPosition", 5);
            AddAsParameter("DefaultMagnetBarCalibrationOffset", 15);

            AddAsParameter("StepSizeHorizontalInMm", 0.03175);
            AddAsParameter("StepSizeVerticalInMm", 0.0635);

            AddAsParameter("PortNumberHeater", 2);
            AddAsParameter("PortNumberHeaterVoltageLoopback", 7);
            AddAsParameter("PortNumberStepperOptoInterrupter", 3);
            AddAsParameter("PortNumberDoorOptoInterrupter", 4);
            AddAsParameter("PortNumberTouchSensor", 5);
            AddAsParameter("PortNumberUV", 1);

            AddAsParameter("TempSensorCoefficient", 10);
            AddAsParameter("TempDACDivider", 2);

            AddAsParameter("TrayStepperOptoInterrupterBit", 3);
            AddAsParameter("PlungerPickUpLocation", 916);
            AddAsParameter("PlungerStepperOptoInterrupterBit", 1);
            AddAsParameter("PlungerApertureOffset", 472);
            AddAsParameter("PlungerEngageAdjustment", 23);
            // Depends on PlungerPickUpLocation having been added above as a boxed int; with the
            // defaults this is 916 - 125 = 791.
            AddAsParameter("PlungerTapLocation", (int)this["PlungerPickUpLocation"].Value - 125);
            AddAsParameter("PlungerTapCartridgeSteps", 935);
            AddAsParameter("PlungerTapAllowedStepLoss", 20);
            AddAsParameter("PlungerTapCartridgeAllowedStepLoss", 10);
            AddAsParameter("PlungerBarHomeLocationInSteps", (int)0);
            AddAsParameter("PlungerTapElutionTubesLocationMm", (double)53.5);

            AddAsParameter("MagnetStepperOptoInterrupterBit", 2);

            AddAsParameter("TrayDoorOpenLocationMm", 184D);
            AddAsParameter("TrayMaxInternalTravelLocationMm", 90D);
            AddAsParameter("TrayInitializeWithoutHomingSteps", 750);

            AddAsParameter("UVLampMinMv", 600);
            AddAsParameter("UVLampMaxMv", 1200);

            AddAsParameter("DefaultStepLossThresholdTray", 36);
            AddAsParameter("DefaultStepLossThresholdPlungerBar", 25);
            AddAsParameter("DefaultStepLossThresholdMagnetBar", 25);

            // Nine tray positions in descending order, with the last one negative.
            AddAsParameter("TrayWellLocations", new int[] { 
                3280,
                2823,
                2508,
                2193, 
                1878, 
                1563, 
                1248, 
                933, 
                -27 });

            AddAsParameter("TraySpeedDuringDoorOperation", 10000);

            AddAsParameter("CurrentTable", GetCurrentTable());

        }

        /// <summary>
        /// Each axis entry holds the axis's numeric enum value (format "D") followed by [start,
        /// end, level] ranges. Plunger and magnet share the ranges 0-1500, 1500-5000, 5000-20000
        /// and 20000-30000; the tray has one range, 0-5000. Levels are stored by enum member name,
        /// so renaming a Level member changes the stored text.
        /// </summary>
        static string GetCurrentTable ()
        {

            var plunger = AresAxes.PlungerBar.ToString("D");
            var magnet = AresAxes.MagnetBar.ToString("D");
            var tray = AresAxes.Tray.ToString("D");

            var mid = Level.CurveLegInductionWhite.ToString();
            var lng = Level.EvaporationLineLegPurpleDot.ToString();
            var ext = Level.DOSandMagnetToRackPurpleSomeRequired.ToString();
            var vhg = Level.VeryHighDistanceToRackPurpleHalf.ToString();
            var max = Level.MaximumPurpleMoreRequired.ToString();

            var profile = new[]{

                        //plunger bar current profile:
                        new object[] { plunger, 
                            new[] { "0"     , "1500" , mid }, 
                            new[] { "1500"  , "5000" , lng }, 
                            new[] { "5000"  , "20000", ext }, 
                            new[] { "20000" , "30000", vhg }, 
                        },

                        //magnet bar current profile:
                        new object[] { magnet, 
                            new[] { "0"     , "1500" , mid }, 
                            new[] { "1500"  , "5000" , lng }, 
                            new[] { "5000"  , "20000", ext }, 
                            new[] { "20000" , "30000", vhg }, 
                        },

                        //tray current profile:
                        new object[] { tray, 
                            new[] { "0"     , "5000" , max }, 
                        },
            };

            return Serialization.ToJSON(profile);
        }
    }
}
