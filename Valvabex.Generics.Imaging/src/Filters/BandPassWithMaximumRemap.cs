/*
 * Changes BandPass so that out-of-band pixels are set to a band edge instead of being zeroed. The
 * edge percentage is mapped back onto the 0–255 byte scale.
 */
using System;
using Valvabex.Generics.Extensions;
using System.Drawing.Imaging;
using AForge.Imaging;

#region Using

using Valvabex.Generics;

#endregion

namespace Valvabex.Generics.Imaging.Filters
{
    public class BandPassWithMaximumRemap : BandPass
    {
        public BandPassWithMaximumRemap()
        {
            Name = "BandPassWithMaximumRemap";
        }

        public BandPassWithMaximumRemap(Range<float> LumPercent): base(LumPercent)
        {
            Properties.AddAsParameter("Band", LumPercent);
        }

        protected override void Evaluate(Range<float> band, float lumValue, int bytesPerPixel, byte[] rgbValues, int rgbValuesIndex)
        {
            if (!band.CompareWith(lumValue))
            {

                // A negative Compare result picks Min and any other result picks Max. With a 10–70
                // band this writes 10 * 255 / 100 = 25 or 70 * 255 / 100 = 178.
                byte set = band.Compare(lumValue) < 0 ? 
                    (byte)(band.Min * byte.MaxValue /100) : 
                    (byte)(band.Max * byte.MaxValue / 100);

                //BGR
                int end = rgbValuesIndex + (bytesPerPixel != 4 ? bytesPerPixel : bytesPerPixel - 1);
                for (int i = rgbValuesIndex; i < end; i++)
                {
                    rgbValues[i] = set;
                }
            }
        }
    }
}
