/*
 * Holds the camera's capture options and builds them from the application's appSettings section.
 * FromAppSettings starts from a default instance and overwrites the frame count, frame duration
 * and flag options with configured values or fixed fallback strings. It sets the capture path only
 * when a base path is configured, and it parses the crop rectangle from a comma-separated list.
 * ToString prints every option on one line for logging. The properties are plain auto-properties,
 * so code can also fill in an instance after construction.
 */
using Valvabex.Generics;
using Valvabex.Generics.Extensions;
using System;
using System.Configuration;
using System.IO;
using System.Text;
using System.Drawing;

namespace Valtara.OrcaFlash4LT
{
    public class CaptureSettings
    {
        /// <summary>
        /// Reads capture settings from the application settings
        /// </summary>
        static public CaptureSettings FromAppSettings()
        {
            // Each option is read by key. When the key is absent, it is parsed from a fixed
            // fallback string, so these fallbacks replace the constructor's values: a missing
            // CaptureFrameDuration gives 0.2, not the 0.5 set in the constructor. Numbers are
            // parsed with the current culture's format, and a value that can't be parsed throws
            // FormatException out of this method.
            CaptureSettings Output = new CaptureSettings()
            {
                CaptureFrameCount = Convert.ToInt32(ConfigurationManager.AppSettings[KEY_CaptureFrameCount] ?? "100"),
                CaptureFrameDuration = Convert.ToDouble(ConfigurationManager.AppSettings[KEY_CaptureFrameDuration] ?? "0.2"),
                CaptureJitterFix = Convert.ToBoolean(ConfigurationManager.AppSettings[KEY_CaptureJitterFix] ?? "false"),
                CaptureBinningInHardware = Convert.ToBoolean(ConfigurationManager.AppSettings[KEY_CaptureBinningInHardware] ?? "false"),
                CaptureFastReadout = Convert.ToBoolean(ConfigurationManager.AppSettings[KEY_CaptureFastReadout] ?? "false"),
                CaptureBinning = Convert.ToBoolean(ConfigurationManager.AppSettings[KEY_CaptureBinning] ?? "true"),
                CaptureRollingShutter = Convert.ToBoolean(ConfigurationManager.AppSettings[KEY_CaptureRollingShutter] ?? "true"),
                CaptureRetainFrames = Convert.ToBoolean(ConfigurationManager.AppSettings[KEY_CaptureRetainFrames] ?? "false"),
            };

            // Without a CaptureBasePath key, the constructor's default of .\ stays in place; with
            // one, the configured value becomes CapturePath.
            var BasePath = ConfigurationManager.AppSettings[KEY_CaptureBasePath];
            if(BasePath !=null)
            {
                Output.CapturePath = BasePath ?? Path.Combine(BasePath,DateTime.Now.ToString().ToSafeFilename());
            }

            // A missing key gives an all-zero crop (Rectangle.Empty).
            var CaptureCrop = ConfigurationManager.AppSettings[KEY_CaptureCrop];
            if(CaptureCrop == null)
            {
                Output.CaptureCrop = Rectangle.Empty;
            }
            else
            {
                // The value lists X, Y, Width and Height in that order: "10,20,300,400" gives a
                // 300x400 rectangle with its top-left corner at (10,20). Fewer than four parts
                // throws IndexOutOfRangeException, parts past the fourth are ignored, and a part
                // that isn't an integer throws FormatException.
                var CropSettings = CaptureCrop.Split(new char[] { ','});
                Output.CaptureCrop = new Rectangle(
                    Convert.ToInt32(CropSettings[0]),
                    Convert.ToInt32(CropSettings[1]),
                    Convert.ToInt32(CropSettings[2]),
                    Convert.ToInt32(CropSettings[3])
                    );
            }

            return Output;
        }

        const string KEY_CaptureBasePath = "CaptureBasePath";

        const string KEY_CaptureFrameCount = "CaptureFrameCount";

        const string KEY_CaptureFrameDuration = "CaptureFrameDuration";

        const string KEY_CaptureCrop = "CaptureCrop";

        const string KEY_CaptureJitterFix = "CaptureJitterFix";

        const string KEY_CaptureBinningInHardware = "CaptureBinningInHardware";

        const string KEY_CaptureFastReadout = "CaptureFastReadout";

        const string KEY_CaptureBinning = "CaptureBinning";

        const string KEY_CaptureLanes = "CaptureLanes";

        const string KEY_CaptureLaneWidth = "CaptureLaneWidth";

        const string KEY_CaptureRollingShutter = "CaptureRollingShutter";

        const string KEY_CaptureRetainFrames = "CaptureRetainFrames";

        /// <summary>
        /// Path to the directory where captured data files are written
        /// </summary>
        public string CapturePath { get; set; }

        /// <summary>
        /// Capture Frame Count
        /// </summary>
        public Int32 CaptureFrameCount { get; set; }

        /// <summary>
        /// Capture Frame Duration
        /// </summary>
        public double CaptureFrameDuration { get; set; }

        /// <summary>
        /// Capture Jitter Fix true|false
        /// </summary>
        public bool CaptureJitterFix { get; set; }

        /// <summary>
        /// Capture Binning In Hardware true|false
        /// </summary>
        public bool CaptureBinningInHardware { get; set; }

        /// <summary>
        /// Capture Fast Readout true|false
        /// </summary>
        public bool CaptureFastReadout { get; set; }

        /// <summary>
        /// Capture Rolling Shutter true|false
        /// </summary>
        public bool CaptureRollingShutter { get; set; }

        /// <summary>
        /// Capture Crop
        /// </summary>
        public Rectangle CaptureCrop { get; set; }

        /// <summary>
        /// Capture Binning
        /// </summary>
        public bool CaptureBinning { get; set; }

        public bool CaptureRetainFrames { get; set; }

        /// <summary>
        /// Members not set here keep their type defaults: every flag except CaptureBinning is
        /// false, and CaptureCrop is Rectangle.Empty.
        /// </summary>
        public CaptureSettings()
        {
            // Default values initialized here
            CapturePath = @".\";
            CaptureFrameCount = 100;
            CaptureFrameDuration = 0.5d;
            CaptureBinning = true;
        }

        public override string ToString()
        {
            var Printout = new StringBuilder();
            Printout.AppendFormat("Path: {0}; ", CapturePath);
            Printout.AppendFormat("FrameCount: {0}; ", CaptureFrameCount);
            Printout.AppendFormat("FrameDuration: {0:0.00}; ", CaptureFrameDuration);
            Printout.AppendFormat("JitterFix: {0}; ", CaptureJitterFix);
            Printout.AppendFormat("CaptureBinningInHardware: {0}; ", CaptureBinningInHardware);
            Printout.AppendFormat("CaptureFastReadout: {0}; ", CaptureFastReadout);
            Printout.AppendFormat("CaptureRollingShutter: {0}; ", CaptureRollingShutter);
            Printout.AppendFormat("Binning: {0}; ", CaptureBinning);
            Printout.AppendFormat("Crop: {0}; ", CaptureCrop.ToString());
            Printout.AppendFormat("Retain Frames: {0}; ", CaptureRetainFrames.ToString());
            // Each entry ends in "; " and Trim drops the final space, giving for instance "Path:
            // .\; FrameCount: 100; FrameDuration: 0.50; ... Retain Frames: False;".
            return Printout.ToString().Trim();
        }
    }
}
