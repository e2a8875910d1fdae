/*
 * Applies one RotateFlipType, Rotate270FlipNone by default, to each Source bitmap through
 * Bitmap.RotateFlip, which changes the bitmap in place. The same Source instances are then queued
 * in Processed. The type is stored in Properties under RotateFlip.
 */
using System.Drawing;
using AForge.Imaging.Filters;

#region Using

using Valvabex.Generics;
using Valvabex.Generics.Extensions;

#endregion

namespace Valvabex.Generics.Imaging.Filters
{
    public class Rotate90Flip : Filter
    {
        public Rotate90Flip() : this(RotateFlipType.Rotate270FlipNone)
        {
            Name = "Rotate90Flip";
        }

        public Rotate90Flip(RotateFlipType RotateFlip)
        {
            Properties = new ParameterList();
            Properties.AddAsParameter("RotateFlip", RotateFlip);
        }

        public override void Execute()
        {
            Validations.NotNull(Source, "Invalid source image");
            Initialize();

            var lRotateFliptype = Properties["RotateFlip"].AsValueTypeOf<RotateFlipType>();

            foreach (var lSource in Source)
            {
                lSource.RotateFlip(lRotateFliptype);
                Processed.Add(lSource);
            }
        }
    }
}
