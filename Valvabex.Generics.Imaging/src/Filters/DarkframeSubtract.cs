/*
 * Runs the AForge Difference filter on exactly two source bitmaps and produces one image of their
 * per-pixel absolute difference.
 */
using AForge.Imaging.Filters;

namespace Valvabex.Generics.Imaging.Filters
{
    public class DarkframeSubtract : Filter
    {
        public DarkframeSubtract()
        {
            Name = "DarkframeSubtract";
        }

        public override void Execute()
        {
            Validations.NotNull(Source, "Invalid source image");
            // Any source count other than two fails here, before Processed is touched.
            Validations.IsTrue(Source.Count == 2, "Source images missing or corrupt");

            Initialize();

            Difference filter = new Difference();
            filter.OverlayImage = Source[0];
            Processed.Add(filter.Apply(Source[1]));
        }
    }
}
