/*
 * String names for capture and exposure configuration entries. Each constant's value is its own
 * identifier, so a key reads the same in code and in stored settings.
 */
namespace Valvabex.Generics.Imaging.Config
{
    public static class Keys
    {
        public const string CaptureSize = "CaptureSize";
        public const string CaptureCrop = "CaptureCrop";
        public const string CaptureBinning = "CaptureBinning";
        public const string CaptureRotation = "CaptureRotation";
        public const string ExposureDuration = "ExposureDuration";
        public const string ExposureInterval = "ExposureInterval";
        public const string ExposureFrameCount = "ExposureFrameCount";
        public const string AverageSignal = "AverageSignal";
    }
}
