using Valvabex.Communication;
using Valvabex.Instruments.Parameters;
using Valvabex.Products;

namespace Valvabex.Instruments.Ares
{
    /// <summary>
    /// Properties to pass around.
    /// </summary>
    public class AresProperties : InstrumentParameters
    {
        /// <summary>
        /// ctr
        /// </summary>
        public AresProperties()
        {
            // The calibration locations are copied from the defaults, so changing a default
            // reference position changes the initial calibration too.
            var defaults = new AresDefaultProperties();

            AddAsParameter("TrayCalibrationLocation", defaults["DefaultTrayReferencePosition"].Value);
            AddAsParameter("PlungerCalibrationLocation", defaults["DefaultPlungerBarReferencePosition"].Value);
            AddAsParameter("MagnetCalibrationLocation", defaults["DefaultMagnetBarReferencePosition"].Value);
        }

        /// <summary>
        /// always observe the convention of passing the values for the tray, plunger and magnet bar.
        /// </summary>
        /// <param name="SourceProperties">Properties to extract values from</param>
        /// <param name="Signatures">Signatures object to store values within.</param>
        public static void GenerateSignatures(ProductProperties SourceProperties, ProductSignatures Signatures)
        {
            // The order is plunger, magnet, tray, and it must stay fixed. With the defaults the
            // string is "38.38.1143", and its CRC32 becomes the calibration signature. Reordering
            // the fields changes every signature.
            string referenceString = string.Format("{0}.{1}.{2}",
                SourceProperties["PlungerCalibrationLocation"].AsString,
                SourceProperties["MagnetCalibrationLocation"].AsString,
                SourceProperties["TrayCalibrationLocation"].AsString);

            Signatures.Calibration = Generics.CRC.CRC32.Calculate(referenceString);
        }
    }
}
