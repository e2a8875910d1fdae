/*
 * Computes a 65536-bin histogram of a 16-bit raw frame stored as rows of ushort, and in the same
 * pass finds its minimum, maximum, mean and population standard deviation. Analyze fills the four
 * statistics properties and returns the bins. Draw calls Analyze again and renders the bins as a
 * 1030×1030 bar chart with 64 bins per bar.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using Valvabex.Generics.Extensions;
using DC = System.Runtime.Serialization;
using System.ComponentModel;

namespace Valvabex.Generics.Imaging.Analysis
{
    /// <summary>
    /// Requires raw capture, no pixel format requirements.
    /// Create histogram
    /// </summary>
    public class ImageHistogram
    {
        /// <summary>
        /// Rows of pixel values; each row is walked with its own foreach, so rows need not share a
        /// length.
        /// </summary>
        private ushort[][] m_Source;

        public ImageHistogram(ushort[][] ToAnalyze)
        {
            m_Source = Validations.NotNull(ToAnalyze, "Invalid source raw image");
        }

        /// <summary>
        /// Maximum pixel
        /// </summary>
        [Category("Histogram")]
        public UInt16 Max { get; protected set; }

        /// <summary>
        /// Minimum pixel
        /// </summary>
        [Category("Histogram")]
        public UInt16 Min { get; protected set; }

        /// <summary>
        /// Standard Deviation of Distribution of Pixel values across histogram
        /// </summary>
        [Category("Histogram")]
        public double StandardDev { get; protected set; }

        /// <summary>
        /// Mean of Distribution of Pixel values across histogram
        /// </summary>
        [Category("Histogram")]
        public double Mean { get; protected set; }

        /// <summary>
        /// Analyze the current bitmap, if any, and produce a [65536] bin x-axis
        /// histogram of the sample
        /// </summary>
        /// <returns>65536 lines representing [0-65535] as histogram values</returns>
        public ulong[] Analyze()
        {
            // Locking on the instance stops two concurrent Analyze calls from interleaving their
            // writes to Mean, StandardDev, Max and Min.
            lock (this)
            {
                // There is one bin for each possible ushort value, so any pixel can index its bin
                // directly.
                var histo = new ulong[65536];

                var all = new List<int>();
                // The start values are the opposite extremes, so the first pixel replaces both.
                UInt16 maxv = 0, minv = ushort.MaxValue;
                foreach (var row in m_Source)
                    foreach (var col in row)
                    {
                        if (col > maxv)
                            maxv = col;
                        if (col < minv)
                            minv = col;

                        all.Add(col);
                        histo[col]++;
                    }

                // An image with no pixels leaves this empty, and Average then throws
                // InvalidOperationException.
                var asArray = all.ToArray();

                var avg = asArray.Average();

                double sum = 0;
                foreach (var val in asArray)
                {
                    double dev = val - avg;
                    sum += dev * dev;
                }

                // This divides by the pixel count, not the count minus one, which gives the
                // population deviation: pixels 1 and 3 give mean 2, squared deviations 1+1=2, then
                // 2/2=1, so the deviation is 1.
                sum /= (asArray.Length);
                
                StandardDev = System.Math.Sqrt(sum);
                Mean = avg;

                Max = maxv; Min = minv;

                return histo;
            }
        }

        /// <summary>
        /// Sums each run of 64 consecutive bins into one bar, turning 65536 bins into 1024 bars.
        /// Bars are drawn left to right from x=2, rising from a baseline three pixels above the
        /// bottom edge, and are scaled so the tallest bar's length equals the canvas height.
        /// </summary>
        protected virtual void Draw(ulong[] Values, out Bitmap Canvas)
        {
            Canvas = new Bitmap(1030, 1030);
            Validations.IsTrue(Values.Length == 65536, "Invalid historgram");
            var accum = new List<double>();
            for (int bar = 0; bar < Values.Length; bar += 64)
            {
                var sample = new double[64];
                Array.Copy(Values, bar, sample, 0, 64);

                accum.Add(sample.Sum());
            }

            var max = accum.Max();
            var p = new Pen(Color.Black);
            using (var g = Graphics.FromImage(Canvas))
            {
                g.FillRectangle(
                    new SolidBrush(Color.White),
                    new Rectangle(0, 0, Canvas.Width, Canvas.Height));

                int j = 2;
                foreach (var val in accum)
                {
                    var ty = Canvas.Height - 3 - (int)((Canvas.Height * val) / max);
                    g.DrawLine(p, j, Canvas.Height - 3, j, ty);
                    j++;
                }
            }
        }

        /// <summary>
        /// recreate bitmap to reflect latest source
        /// </summary>
        public void Draw(out Bitmap Canvas)
        {
            Canvas = null;
            if (m_Source == null)
                return;

            // Analyze runs again here, so both the chart and the statistics properties reflect the
            // source's current contents.
            Draw(Analyze(), out Canvas);
        }
    }
}
