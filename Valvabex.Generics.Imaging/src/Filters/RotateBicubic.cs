/*
 * Rotates each source frame by a stored angle in degrees with AForge bicubic interpolation. Frames
 * are passed to the filter in their own pixel format.
 */
using DC = System.Runtime.Serialization;
using System.Drawing.Imaging;
using AForge.Imaging.Filters;
using Valvabex.Generics.Imaging.Interfaces;

namespace Valvabex.Generics.Imaging.Filters
{
    [DC.DataContract(Namespace = "")]
    public class RotateBicubic : FilterPixelFormatDependant
    {
        public RotateBicubic()
        {
            Name = "RotateBicubic";
        }

        /// <summary>
        /// Only the angle is written to the parameter list, under "Angle". Execute reads it back as
        /// a double.
        /// </summary>
        public RotateBicubic(double Angle = 0, PixelFormat FilterPixelFormat = PixelFormat.Format24bppRgb)
            : this()
        {
            Properties = new Config.ParameterList();
            Properties.AddAsParameter("Angle", Angle);
        }

        /// <summary>
        /// One rotation filter is built from the stored angle and applied to every frame.
        /// </summary>
        public override void Execute()
        {
            Validations.NotNull(Source, "Invalid source image");
            Initialize();

            var angle = Properties["Angle"].AsValueTypeOf<double>();
            var x = new AForge.Imaging.Filters.RotateBicubic(angle);
            foreach (var frame in Source)
                Processed.Add(x.Apply(frame));
        }
    }
}
