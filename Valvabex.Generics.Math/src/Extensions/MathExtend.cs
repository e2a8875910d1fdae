/*
 * Static numeric helpers: tolerant equality, logarithms and powers, extremes across jagged arrays,
 * mean, variance and standard deviation, GCD and ratio, and an IC50 estimate. The methods stand
 * alone except where one calls another: Ratio uses GCD, Antilog10 uses Antilog, Le uses L, and
 * IC50Prediction builds a PointToPointCurve.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Valvabex.Generics.Math.Extensions
{
    public class MathExtend
    {

        /// <summary>
        /// The tolerance is relative, 1e-15 times the larger magnitude. Two zeros compare equal,
        /// but 0 and 1e-300 do not, because the tolerance shrinks to 1e-315.
        /// </summary>
        public static bool FloatEqual(double x, double y)
        {
            var max = System.Math.Max(System.Math.Abs(x), System.Math.Abs(y));

            var epsilon = max * 1e-15;
            return System.Math.Abs(x - y) <= epsilon;
        }

        /// <summary>
        /// -ve is a Negative number
        /// </summary>
        public static double Negative(double value)
        {
            return System.Math.Abs(value) * -1;
        }

        public static double Closest(double target, IEnumerable<double> collection)
        {
            // The candidate is compared at full precision, so 2.9 is measured as 0.1 from
            // the target. An empty collection throws.
            return collection
                          .OrderBy(x => System.Math.Abs(x - target))
                          .First();
        }

        /// <summary>
        /// The power is truncated toward zero by the cast to long. Example: Exponents(2, 3) is 8
        /// and Exponents(2, 3, 1.5) is 12.
        /// </summary>
        public static long Exponents(double value, double e = System.Math.E, double prefix = double.NaN)
        {
            if (double.IsNaN(prefix))
            {
                return (long)System.Math.Pow(value, e);
            }

            return (long)(prefix * System.Math.Pow(value, e));
        }

        public static double Antilog(double d, double step = 10)
        {
            return System.Math.Pow(step, d);
        }

        public static double Antilog10(double d)
        {
            return Antilog(d, 10);
        }

        /// <summary>
        /// Works on the absolute value and truncates the logarithm. Example: L2(10) is 3, because
        /// log2 10 is about 3.32.
        /// </summary>
        public static long L2(double a)
        {
            a = System.Math.Abs(a);
            return (long)System.Math.Log(a, 2);
        }

        public static double L10(double a)
        {
            a = System.Math.Abs(a);
            return System.Math.Log(a, 10);
        }

        public static long Le(double a)
        {
            a = System.Math.Abs(a);
            return L(a, System.Math.E);
        }

        /// <summary>
        /// The value and the base are both taken as absolute values before the logarithm, and the
        /// result is truncated. Example: L(500) is 2, because log10 500 is about 2.7.
        /// </summary>
        public static long L(double a, double step = 10)
        {
            a = System.Math.Abs(a);
            step = System.Math.Abs(step);
            return (long)System.Math.Log(a, step);
        }

        /// <summary>
        /// Returns the smallest element in all rows. With no rows the result is double.MaxValue,
        /// and an empty row throws.
        /// </summary>
        public static double Min(params double[][] matrix)
        {
            var v = double.MaxValue;
            foreach (var row in matrix)
            {
                var min = row.Min(y => y);

                if (v > min)
                {
                    v = min;
                }

                if (double.IsNaN(v))
                {
                    foreach (var vr in row)
                    {
                        if (v > vr)
                        {
                            v = vr;
                        }
                    }
                }
            }

            return v;
        }

        /// <summary>
        /// With no rows the result is double.MinValue, and an empty row throws.
        /// </summary>
        public static double Max(params double[][] matrix)
        {
            double v = double.MinValue;
            foreach (var row in matrix)
            {
                var max = row.Max(y => y);

                if (v < max)
                {
                    v = max;
                }

                if (double.IsNaN(v))
                {
                    foreach (var vr in row)
                    {
                        if (v > vr)
                        {
                            v = vr;
                        }
                    }
                }
            }
            return v;
        }

        //It has been proved mathematically that the naive algorithm is numerically unstable
        //and textbook math
        public static double StandardDeviation(List<double> valueList)
        {
            // M holds the running mean and S the running sum of squared deviations, and the result
            // is divided by k-1. Example with 2 and 4: after 2, M is 2 and S is 0; after 4, M is 3
            // and S is 2, so the result is sqrt(2) ≈ 1.414. A single value gives 0/0, which is
            // NaN.
            double M = 0.0;
            double S = 0.0;
            int k = 0;
            foreach (double value in valueList)
            {
                k++;
                double tmpM = M;
                M += (value - tmpM) / k;
                S += (value - tmpM) * (value - M);
            }
            return System.Math.Sqrt(S / (k - 1));
        }

        public static double StandardDeviation(List<double> valueList, double ma)
        {
            double sum = 0.0;
            double sql = 0.0;
            int N = valueList.Count;
            foreach (double value in valueList)
            {
                // sum holds only this value's deviation from the supplied mean ma. The squares are
                // added up in sql.
                sum = value - ma;
                sql += sum * sum;
            }
            return System.Math.Sqrt(sql / (N - 1));
        }

        /// <summary>
        /// The range is half-open, from start up to but not including end. An empty range gives
        /// 0/0, which is NaN.
        /// </summary>
        public static double Mean(List<double> values, int start, int end)
        {
            double s = 0;
            for (int i = start; i < end; i++)
            {
                s += values[i];
            }
            return s / (end - start);
        }

        public static double Variance(List<double> values, double mean, int start, int end)
        {
            double variance = 0.0;
            for (int i = start; i < end; i++)
            {
                variance += System.Math.Pow(values[i] - mean, 2);
            }
            int n = (end - start);
            // The divisor is n-1 whatever the start. Example: range 0..4
            // gives 3, range 1..5 gives 3.
            n -= 1;
            return variance / n;
        }

        /// <summary>
        /// %CV 
        /// </summary>
        public static double ProcentCoefficientOfVariation(double stdDev, double avg)
        {
            // Example: a standard deviation of 2 with an average of 40 gives 5.
            return (stdDev / avg) * 100;
        }


        /// <summary>
        /// Euclid's algorithm runs with floating-point remainders and is folded across the array.
        /// Example: GCD(12, 18, 8) first reduces 12 and 18 to 6, then 6 and 8 to 2. An empty array
        /// throws from Aggregate.
        /// </summary>
        public static double GCD(params double[] numbers)
        {
            Func<double, double, double> gcd = null;
            gcd = (a, b) => b == 0 ? a : gcd(b, a % b);
            return numbers.Aggregate(gcd);
        }

        public static double GCD(double a, double b)
        {
            return b == 0 ? a : GCD(b, a % b);
        }

        public static double Mod(double num1, double num2)
        {
            return num1 % num2;
        }

        public static double Ratio(double num1, double num2)
        {
            // Dividing both numbers by their GCD leaves num2/num1 unchanged. Example: Ratio(4, 6)
            // has GCD 2, so the result is 3/2 = 1.5.
            var gcd = MathExtend.GCD(num1, num2);
            var d1 = num1 / gcd;
            return num2 / gcd / d1;
        }

        public static double Avg(List<double> valueList)
        {
            return valueList.Average(v => v);
        }

        public static double Avg(double r1, double r2)
        {
            return (r1 + r2) / 2;
        }

        public static bool ValidLogBase(double logBase)
        {
            // Bases from 2 to 1000 inclusive pass.
            return !(logBase < 2 || logBase > 1000);
        }

        public static double IC50Prediction(double[] xdata, double[] ydata)
        {
            try
            {
                var fit = new Valvabex.Generics.Math.CurveFitting.PointToPointCurve(xdata, ydata);
                // The target response is halfway between the lowest and highest y.
                var avg = (ydata.Max() + ydata.Min())/2;
                var predict = fit.XatY(avg);
                if (predict > xdata.Max() || predict < xdata.Min())
                {
                    // A prediction outside the x range is replaced by the middle array element.
                    // Example: with 5 x values, index 2 is used.
                    predict = xdata[xdata.Length / 2];
                }
                return predict;
            }
            catch
            {
            }
            // After any exception the result is the mean of the first and last x.
            return (xdata.First() + xdata.Last()) / 2;
        }
    }
}
