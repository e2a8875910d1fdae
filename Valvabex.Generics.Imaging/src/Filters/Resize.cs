/*
 * Resizes every source frame to one stored width and height. It uses a bicubic, bilinear or
 * nearest-neighbour AForge filter, chosen by a stored algorithm code.
 */
using DC = System.Runtime.Serialization;
using System.Drawing;
using AForge.Imaging.Filters;
using Valvabex.Generics.Imaging.Interfaces;

namespace Valvabex.Generics.Imaging.Filters
{
    public class Resize : Filter
    {
        /// <summary>
        /// Algorithm to use
        /// </summary>
        public enum Algorithm
        {
            Bicubic,
            Bilinear,
            NearestNeighbor,
        };

        public Resize()
        {
            Name = "Resize";
        }

        /// <summary>
        /// Resize filter
        /// resizes bmp to the given width and height
        /// using the given algorithm (Bicubic by default)
        /// </summary>
        public Resize(int Width = int.MaxValue, int Height = int.MaxValue,
            Algorithm Alg = Algorithm.Bicubic)
            : this()
        {
            // Size is stored as a two-element array of width then height. The algorithm is stored
            // as its int value and is cast back in Execute.
            Properties = new Generics.Imaging.Config.ParameterList();
            Properties.AddAsParameter("Size", new int[] { Width, Height });
            Properties.AddAsParameter("Algorithm", (int)Alg);
        }

        /// <summary>
        /// A Size overload always selects bicubic.
        /// </summary>
        public Resize(Size ToResize)
            : this(ToResize.Width, ToResize.Height, Algorithm.Bicubic) { }

        public override void Execute()
        {
            Validations.NotNull(Source, "Invalid source image");
            Initialize();

            var alg = Properties["Algorithm"].AsInt;
            var size = Properties["Size"].AsTypeOf<int[]>();

            BaseResizeFilter filter = null;

            // A stored algorithm code outside the three members matches no case and leaves filter
            // null, so the validation below fails.
            switch ((Algorithm)alg)
            {
                case Algorithm.Bicubic:
                    filter = new ResizeBicubic(size[0], size[1]);
                    break;
                case Algorithm.Bilinear:
                    filter = new ResizeBilinear(size[0], size[1]);
                    break;
                case Algorithm.NearestNeighbor:
                    filter = new ResizeNearestNeighbor(size[0], size[1]);
                    break;
            }

            Validations.NotNull(filter, "Invalid filter");
            // One filter instance, built once, is applied to every frame.
            foreach (var frame in Source)
                Processed.Add(filter.Apply(frame));
        }
    }
}
