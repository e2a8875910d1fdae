using System;
using AForge.Imaging.Filters;
using DC = System.Runtime.Serialization;
using System.Drawing;
using Valvabex.Generics.Imaging.Interfaces;

namespace Valvabex.Generics.Imaging.Filters
{
    /// <summary>
    /// Crop bmp
    /// </summary>
    [DC.DataContract(Namespace = "")]
    public class Crop : Filter
    {
        public Crop()
        {
            Name = "Crop";
        }

        /// <summary>
        /// Defaults of int.MaxValue for Width and Height are stored as given; width and height are
        /// limited to each frame's size at execution time.
        /// </summary>
        public Crop(int Left = 0, int Top = 0,
            int Width = int.MaxValue, int Height = int.MaxValue)
            : this()
        {
            Properties = new Config.ParameterList();
            Properties.AddAsParameter("Rectangle", new int[] { Left, Top, Width, Height });
        }

        public Crop(Rectangle ToCrop)
            : this(ToCrop.Left, ToCrop.Top, ToCrop.Width, ToCrop.Height) { }

        public override void Execute()
        {
            Validations.NotNull(Source, "Invalid source image");
            Initialize();

            // The array order is Left, Top, Width, Height, which matches the order the constructor
            // stores.
            var rect = Properties["Rectangle"].AsTypeOf<int[]>();

            foreach (var frame in Source)
            {
                var w = System.Math.Min(rect[2], frame.Width - rect[0]);
                var h = System.Math.Min(rect[3], frame.Height - rect[1]);
                var x = new AForge.Imaging.Filters.Crop(new Rectangle(rect[0], rect[1], w, h));
                Processed.Add(x.Apply(frame));
            }
        }
    }
}
