/*
 * Computes the Z′ factor from two sets of control samples during construction, and stores Z′ and
 * each control's standard deviation. The x and y data go only to the PointToPointCurve base. Means
 * and deviations come from NMath's NaN-ignoring statistics.
 */
#region

using System;
using System.Windows;
using CenterSpace.NMath.Core;
using CenterSpace.NMath.Stats;
using Valvabex.Generics.Math.Extensions;

#endregion

namespace Valvabex.Generics.Math.CurveFitting
{
    /// <summary>
    ///   Z prime factor: ZPF >= 0.5
    ///   http://en.wikipedia.org/wiki/Z-factor
    /// </summary>
    public class ZPrimeFactor : PointToPointCurve
    {
        public ZPrimeFactor(double[] xdata, double[] ydata, double[] control1, double[] control2)
            : base(xdata, ydata)
        {
            // Z prime factor: ZPF >= 0.5 http://en.wikipedia.org/wiki/Z-factor
            double w1 = StatsFunctions.NaNStandardDeviation(control1);
            double m1 = StatsFunctions.NaNMean(control1);
            double w2 = StatsFunctions.NaNStandardDeviation(control2);
            double m2 = StatsFunctions.NaNMean(control2);
            // Example: means 100 and 10 with deviations 5 and 5 give 1 − 30 / 90 ≈ 0.667. Equal
            // means make the divisor zero.
            double zpf = 1 - (((3.0*w1) + (3.0*w2))/(System.Math.Abs(m1 - m2)));
            ZPrime = zpf;
            StdDev1 = w1;
            StdDev2 = w2;
        }

        public double ZPrime { get; protected set; }
        public double StdDev1 { get; protected set; }
        public double StdDev2 { get; protected set; }
    }
}
