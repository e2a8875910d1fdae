/*
 * Adjusts contrast in two stages. First, a BandPassWithMaximumRemap over the Band range (0–70
 * percent by default) clamps brightness to that band. Then AForge's ContrastStretch is applied to
 * each result. Each stretched image is checked with a histogram. If the histogram Min equals
 * ushort.MaxValue, the image is replaced by one built from AsRawCapture with value 0 in the
 * pre-stretch pixel format.
 */
using System;
using System.Drawing;
using Valvabex.Generics.Extensions;
using System.Drawing.Imaging;
using AForge.Imaging;
using AForge.Imaging.Filters;
using Valvabex.Generics.Imaging;
using Valvabex.Generics.Imaging.Analysis;

#region Using

using Valvabex.Generics;

#endregion

namespace Valvabex.Generics.Imaging.Filters
{
    public class ContrastAdjust : Filter
    {
        public ContrastAdjust()
        {
            Name = "ContrastAdjust";
            Properties = new ParameterList();   
            Properties.AddAsParameter("Band", new Range<float>(0, 70, RangeType.FromLeft));
        }

        public ContrastAdjust(Range<float> LumPercent): this()
        {
            Properties.AddAsParameter("Band", LumPercent);
        }

        public override void Execute()
        {
            Validations.NotNull(Source, "Invalid source image");
            Initialize();

            // Band is read after Initialize, so a missing Band throws with Processed already
            // cleared.
            var lBand = Validations.NotNull(Properties.TryGetTypeByName("Band", (Range<float>)null), "Invalid band");

            // A separate filter instance does the band pass. This filter's Source bitmaps are
            // added to that instance's Source, not copied.
            var lBandPass = new BandPassWithMaximumRemap(lBand);
            foreach (var lSrc in Source)
            {
                lBandPass.Source.Add(lSrc);
            }
            lBandPass.Execute();

            foreach (var lPreProcessed in lBandPass.Processed)
            {
                var lContrastStretch = new ContrastStretch();

                var lProcessed = lContrastStretch.Apply(lPreProcessed);
                var lVerify = new ImageHistogram(lProcessed.AsRawCapture());
                lVerify.Analyze();
                if (ushort.MaxValue == lVerify.Min)
                {
                    Processed.Add(BitmapExtensions.AsRawCapture(lProcessed.Size, 0).AsBitmap(lPreProcessed.PixelFormat, false, 0));
                }
                else
                {
                    Processed.Add(lProcessed);
                }
            }
        }
    }
}
