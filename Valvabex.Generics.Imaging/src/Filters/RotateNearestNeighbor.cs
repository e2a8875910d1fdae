/*
 * Rotates each source frame by a stored angle with AForge nearest-neighbour interpolation. Each
 * frame first goes through ToPixelFormat with the filter's pixel format, which defaults to 24bpp
 * RGB.
 */
using DC = System.Runtime.Serialization;
using System.Drawing.Imaging;
using AForge.Imaging.Filters;
using Valvabex.Generics.Imaging.Interfaces;

namespace Valvabex.Generics.Imaging.Filters
{
    /// <summary>
    /// Rotate bmp by angle degrees
    /// </summary>
    [DC.DataContract(Namespace = "")]
    public class RotateNearestNeighbor : FilterPixelFormatDependant
    {
        public RotateNearestNeighbor()
        {
            Name = "RotateNearestNeighbor";
        }

        /// <summary>
        /// Rotate bmp by angle degrees
        /// </summary>
        /// <param name="Angle">for giving a angle</param>
        /// <param name="FilterPixelFormat">for giving a pixelformat</param>
        public RotateNearestNeighbor(double Angle = 0, PixelFormat FilterPixelFormat = PixelFormat.Format24bppRgb)
            : this()
        {
            // The angle goes into the parameter list, while the pixel format goes into the
            // inherited FilterPixelFormat property that Execute uses.
            Properties = new Config.ParameterList();
            Properties.AddAsParameter("Angle", Angle);
            this.FilterPixelFormat = FilterPixelFormat;
        }

        public override void Execute()
        {
            Validations.NotNull(Source, "Invalid source image");
            Initialize();

            var angle = Properties["Angle"].AsValueTypeOf<double>();
            var x = new AForge.Imaging.Filters.RotateNearestNeighbor(angle);
            foreach (var frame in Source)
            {
                // The frame is run through ToPixelFormat before rotating, so every output is
                // rotated from the same configured format.
                var bmp = x.Apply(frame.ToPixelFormat(FilterPixelFormat));
                Processed.Add(bmp);
            }
        }
    }
}
