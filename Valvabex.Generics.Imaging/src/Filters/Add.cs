/*
 * Sums all Source bitmaps pixel by pixel with AForge's Add filter, applied in place onto the first
 * bitmap, which then goes into Processed. That first Source bitmap is therefore changed. A single
 * bitmap passes through unchanged, and an empty Source adds a null entry.
 */
using System.Drawing;

using AForge.Imaging;

#region Using

using Valvabex.Generics;

#endregion

namespace Valvabex.Generics.Imaging.Filters
{
    [System.Runtime.Serialization.DataContractAttribute(Namespace = "")]
    public class Add : Filter
    {
        public Add()
        {
            Name = "Add";
        }

        public Add(params Bitmap[] ToMerge)
        {
            foreach (var bmp in ToMerge)
            {
                Source.Add(bmp);
            }
        }

        public override void Execute()
        {
            Validations.NotNull(Source, "Invalid source image");
            Initialize();
            Bitmap lResult = null;
            foreach (var lCurrentBmp in Source)
            {
                if (lResult == null)
                {
                    lResult = lCurrentBmp;
                    continue;
                }
                new AForge.Imaging.Filters.Add(lCurrentBmp).ApplyInPlace(lResult);
            }
            Processed.Add(lResult);
        }
    }
}
