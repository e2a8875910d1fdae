/*
 * Combines all source bitmaps into one by folding each later bitmap into the first with AForge
 * Merge, which keeps the per-pixel maximum.
 */
using System.Drawing;
using DC = System.Runtime.Serialization;
using AForge.Imaging.Filters;

namespace Valvabex.Generics.Imaging.Filters
{
    [DC.DataContract(Namespace = "")]
    public class Merge : Filter
    {
        public Merge()
        {
            Name = "Merge";
        }

        public Merge(params Bitmap[] ToMerge)
        {
            foreach (var tom in ToMerge)
                Source.Add(tom);
        }

        public override void Execute()
        {
            Validations.NotNull(Source, "Invalid source image");
            Initialize();

            // The first source bitmap itself is modified in place and becomes the output. An empty
            // Source adds null to Processed.
            Bitmap b = null;
            foreach (var tom in Source)
                if (b == null)
                    b = tom;
                else
                    (new AForge.Imaging.Filters.Merge(tom)).ApplyInPlace(b);

            Processed.Add(b);
        }
    }
}
