/*
 * Holds optional tray, plunger and magnet location values for calibration.
 */
namespace Valvabex.Instruments.Ares.Services
{
    public class CalibrationInfo
    {
        public int? TrayLocation { get; set; }
        public int? PlungerLocation { get; set; }
        public int? MagnetLocation { get; set; }
    }
}
