/*
 * Fits the saturating model p0·x / (p1 + x) through ParameterFit, starting from the largest x and
 * 0.1, and exposes the two fitted values as Bmax and Kd. The static Evaluate applies the same
 * formula to given values without fitting.
 */
using System;
using System.Linq;
using CenterSpace.NMath.Analysis;
using CenterSpace.NMath.Core;
using CenterSpace.NMath.Stats;

namespace Valvabex.Generics.Math.CurveFitting
{
    public class TwoParameterFit : ParameterFit
    {
        public TwoParameterFit(double[] xdata, double[] ydata) : base(xdata, ydata, TwoParameterFunction)
        {
            // Also serves as the upper bound for the XatY search.
            _xmax = xdata.Max();
            var start = new DoubleVector(new[] { _xmax, 0.1 }); // Vmax, Km
            CalculateCoefficients(xdata, ydata, start);
        }

        /// <summary>
        /// At x = Kd the value is half of Bmax: Bmax 10, Kd 2 and x 2 give 20 / 4 = 5. At x = −Kd
        /// the denominator is zero.
        /// </summary>
        private static double TwoParameterFunction(DoubleVector p, double x)
        {
            // Bmax*X / (Kd + X)
            return ((p[0] * x) / (p[1] + x));
        }

        public static double Evaluate(double bmax, double kd, double x)
        {
            return TwoParameterFunction(new DoubleVector(new[] {bmax, kd}), x);
        }
        #region IBaseFit Members

        public double Bmax
        {
            get { return Coefficients[0]; }
        }

        public double Kd
        {
            get { return Coefficients[1]; }
        }

        public override string ToString(string format)
        {
            string normal = string.Format("{{0{0}}}x / ({{1{0}}} + x) R2={{2{0}}}", NumberFormat(format));
            object[] parameters = { Bmax, Kd, R2 };
            return string.Format(normal, parameters);
        }

        public override double Evaluate(string expression)
        {
            return double.NaN;
        }

        #endregion
    }
}
