/*
 * Extension methods that combine several 16-bit raw frames into one. Frames can be added into a
 * double accumulator, summed into a clamped ushort image, or summed into floats. The float sums
 * are then brought back to ushort either by dividing by a factor (ToRaw) or by linearly stretching
 * their min–max span onto a target range (AutoNormalize). Min and Max over the jagged float arrays
 * support that stretch.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using Valvabex.Generics.Extensions;

namespace Valvabex.Generics.Imaging.Extensions
{
    public static class BitmapRawStackingExtensions
    {
        /// <summary>
        /// Accumulate raw, regardless of dimensions
        /// </summary>
        /// <param name="ToAggregate"></param>
        /// <param name="Accumulator"></param>
        /// <returns></returns>
        public static double[][] Accumulate(this ushort[][] ToAggregate, ref double[][] Accumulator)
        {
            Validations.NotNull(ToAggregate, "ToAggregate");
            Validations.IsTrue(ToAggregate.Length != 0, "ToAggregate");

            int h = ToAggregate.Length;
            // The width is taken from row 0 and used for every row.
            int w = ToAggregate[0].Length;

            if (Accumulator == null)
            {
                Accumulator = new double[h][];
                for (int i = 0; i < h; i++)
                {
                    Accumulator[i] = new double[w];
                    for (int j = 0; j < w; j++)
                        Accumulator[i][j] = ToAggregate[i][j];
                }
            }
            else
                for (int i = 0; i < h; i++)
                    for (int j = 0; j < w; j++)
                        Accumulator[i][j] += ToAggregate[i][j];

            return Accumulator;
        }

        /// <summary>
        /// Transform double[][] to ushort[][] based on 
        /// maximum and minimum values in aggregate 
        /// to produce a raw capture that has values that 
        /// range between [0 - 65535]
        /// </summary>
        /// <param name="ToExtend"></param>
        /// <returns></returns>
        public static ushort[][] AsRawCapture(this double[][] ToExtend)
        {
            try
            {
                double maxv = double.MinValue;
                foreach (var row in ToExtend)
                    maxv = System.Math.Max(maxv, row.Max());

                var xtend = new List<ushort[]>();
                foreach (var row in ToExtend)
                {
                    var nrow = new ushort[row.Length];
                    for (int col = 0; col < row.Length; col++)
                        nrow[col] = Convert.ToUInt16(
                            ((double)ushort.MaxValue) * (row[col] / maxv));
                    xtend.Add(nrow);
                }

                return xtend.ToArray();
            }
            catch
            {
                return null;
            }
        }
    

        /// <summary>
        /// Given a list of x Images
        /// return single with 16bppbpsPerSample where
        /// pixels = SUM(PIXEL(i)) where i = index of image [0:x]
        /// </summary>
        /// <param name="Images"></param>
        /// <returns></returns>
        public static ushort[][] StackSum(this List<ushort[][]> Images)
        {
            Validations.NotNull(Images, "Images");

            ushort[,] ssum = null;
            var ssize = Rectangle.Empty;
            foreach (var img in Images)
            {
                if (ssum == null)
                {
                    ssize = img.Dimensions();
                    ssum = new ushort[ssize.Height, ssize.Width];
                }

                Validations.IsTrue(ssize == img.Dimensions(),
                    new InvalidDataException("Dimension mismatch"));

                for (int r = ssize.Top; r < ssize.Bottom; r++)
                    for (int c = ssize.Left; c < ssize.Right; c++)
                    {
                        // Adding two ushort values yields an int, so this sum cannot wrap before
                        // it is clamped.
                        var x = ssum[r, c] + img[r][c];

                        // Sums cap at 65535: 60000+10000=70000 is stored as 65535.
                        ssum[r, c] = unchecked((ushort)System.Math.Min(x, 65535));
                    }
            }

            return ssum.Stagger(true);
        }

        /// <summary>
        /// Given a list of x images
        /// return as a 32-bit float where pixels
        /// are the SUM(PIXEL(I)) where i[0:x)
        /// </summary>
        /// <param name="Images"></param>
        /// <returns></returns>
        public static float[][] StackSumFloatingPoint(this List<ushort[][]> Images)
        {
            Validations.NotNull(Images, "Images");

            float[,] ssum = null;
            var ssize = Rectangle.Empty;
            foreach (var img in Images)
            {
                if (ssum == null)
                {
                    ssize = img.Dimensions();
                    ssum = new float[ssize.Height, ssize.Width];
                }

                Validations.IsTrue(ssize == img.Dimensions(),
                    new InvalidDataException("Dimension mismatch"));

                for (int r = ssize.Top; r < ssize.Bottom; r++)
                    for (int c = ssize.Left; c < ssize.Right; c++)
                        ssum[r, c] += img[r][c];
            }

            return ssum.Stagger(true);
        }


        /// <summary>
        /// Return maximum value 
        /// </summary>
        /// <param name="Aggregate"></param>
        /// <returns></returns>
        public static float Max(this float[][] Aggregate)
        {
            float max = float.MinValue;
            foreach (var arry in Aggregate)
                max = System.Math.Max(max, arry.Max());

            return max;
        }

        /// <summary>
        /// Return minimum value
        /// </summary>
        /// <param name="Aggregate"></param>
        /// <returns></returns>
        public static float Min(this float[][] Aggregate)
        {
            float min = float.MaxValue;
            foreach (var arry in Aggregate)
                min = System.Math.Min(min, arry.Min());

            return min;
        }

        /// <summary>
        /// Reduce resolution by dividing by factor to 
        /// produce 16bpp
        /// </summary>
        /// <param name="Aggregate"></param>
        /// <param name="Factor"></param>
        /// <returns></returns>
        public static ushort[][] ToRaw(this float[][] Aggregate, int Factor)
        {
            float min = Min(Aggregate), max = Max(Aggregate);
            var h = Aggregate.Length;
            var w = Aggregate[0].Length;
            
            var reduced = new ushort[h][];
            for (int i = 0; i < h; i++)
            {
                var row = new ushort[w];
                for (int j = 0; j < w; j++)
                {
                    var pixel = Aggregate[i][j];
                    
                    row[j] = Convert.ToUInt16(pixel / Factor);
                }
                reduced[i] = row;
            }

            return reduced;
        }

        /// <summary>
        /// Linearly maps the data's min..max onto NormalizedRange, which defaults to 0..65535.
        /// </summary>
        public static ushort[][] AutoNormalize(this float[][] Aggregate,
            Range<UInt16> NormalizedRange = null)
        {
            if (NormalizedRange == null)
                NormalizedRange = new Range<UInt16>(0, ushort.MaxValue);
            
            float min = Min(Aggregate), max = Max(Aggregate);
            var h = Aggregate.Length;
            var w = Aggregate[0].Length;

            var reduced = new ushort[h][];
            int delta = NormalizedRange.Max - NormalizedRange.Min;

            for (int i = 0; i < h; i++)
            {
                var row = new ushort[w];
                // When every value is equal, max−min is zero, and the row keeps its default zeros
                // rather than NormalizedRange.Min.
                if (max - min > 0)
                    for (int j = 0; j < w; j++)
                    {
                        var pixel = Aggregate[i][j];
                        // With min 100 and max 300, pixel 200 maps to 0.5×65535+0=32767.5, which
                        // Convert rounds to the even 32768.
                        row[j] = Convert.ToUInt16(
                            ((pixel - min) / (max - min)) * delta + NormalizedRange.Min);
                    }
                reduced[i] = row;
            }

            return reduced;
        }
    }
}
