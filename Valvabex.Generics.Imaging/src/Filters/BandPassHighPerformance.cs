/*
 * Performs the band pass with AForge's ColorFiltering instead of a byte loop. The integer Band
 * percentages become 0–255 limits, and the same range is applied to red, green and blue. Each
 * Source bitmap yields a new filtered bitmap in Processed.
 */
using System;
using System.Linq;
using Valvabex.Generics.Imaging;
using AForge.Imaging.Filters;
using AForge;

#region Using

using Valvabex.Generics;
using Valvabex.Generics.Extensions;

#endregion

namespace Valvabex.Generics.Imaging.Filters
{
    public class BandPassHighPerformance : Filter
    {
        public BandPassHighPerformance()
        {
            Name = "BandPass";
            Properties = new ParameterList();
        }

        public BandPassHighPerformance(Range<int> LumPercent): this()
        {
            Properties.AddAsParameter("Band", LumPercent);
        }

        public override void Execute()
        {
            Validations.NotNull(Source, "Invalid source image");
            var lBand = Validations.NotNull(Properties.TryGetTypeByName("Band", (Range<int>)null), "Invalid band");
            // Converts percent to the byte scale: Min 20 gives 5120 / 100 = 51, Max 80 gives 204,
            // and 100 gives 256.
            int lMin = (lBand.Min << 8) / 100;
            int lMax = (lBand.Max << 8) / 100;

            ColorFiltering lFilter = new ColorFiltering()
            {
                Red = new IntRange(lMin, lMax),
                Green = new IntRange(lMin, lMax),
                Blue = new IntRange(lMin, lMax)
            };
            Initialize();

            foreach (var lBMP in Source)
            {
                Processed.Add(lFilter.Apply(lBMP));
            }
        }
    }
}
