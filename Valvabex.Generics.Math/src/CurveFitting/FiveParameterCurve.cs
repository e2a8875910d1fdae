/*
 * Fits the five-parameter logistic by handing the model function and a start guess to
 * ParameterFit's CalculateCoefficients. The named properties read Coefficients in the order a, b,
 * c, d, g.
 */
using System;
using System.Linq;
using CenterSpace.NMath.Core;

namespace Valvabex.Generics.Math.CurveFitting
{
    /// <summary>
    ///   Five-parameter logistic: y = d + (a - d) / (1 + (x/c)^b)^g
    /// </summary>
    public class FiveParameterCurve : ParameterFit
    {
        public FiveParameterCurve(double[] xdata, double[] ydata) : base(xdata, ydata, FiveParameterLogisticFunction)
        {
            double min = xdata.Min();
            double max = _xmax = xdata.Max();
            // The start guess takes a from the first y and d from the last, slope and asymmetry 1,
            // and c from the four-parameter helper over the x range. An empty xdata throws in Min
            // before any fit.
            var start = new DoubleVector(new[] { ydata.FirstOrDefault(), 1.0, FourParameterFit.CalculateInitialHalfMaximalConcentration(min, max), ydata.LastOrDefault(), 1.0 });
            CalculateCoefficients(xdata, ydata, start);
        }

        private static double FiveParameterLogisticFunction(DoubleVector p, double x)
        {
            // At x = c the denominator is 2^g, so with g = 1 the curve sits halfway between a and
            // d, as in the four-parameter form.
            return p[3] + (p[0] - p[3]) / System.Math.Pow(1 + System.Math.Pow(x / p[2], p[1]), p[4]);
        }

        public override int MinimumRequiredDataCount
        {
            get { return 5; }
        }

        public double Bottom
        {
            get { return Coefficients[0]; }
        }

        public double Slope
        {
            get { return Coefficients[1]; }
        }

        public double HalfMaximalConcentration
        {
            get { return Coefficients[2]; }
        }

        public double Top
        {
            get { return Coefficients[3]; }
        }

        public double Asymmetry
        {
            get { return Coefficients[4]; }
        }

        public override string ToString(string format)
        {
            string normal = string.Format("{{3{0}}} + ({{0{0}}} - {{3{0}}}) / (1 + (x/{{2{0}}})^{{1{0}}})^{{4{0}}} R2={{5{0}}}", NumberFormat(format));
            object[] parameters = { Bottom, Slope, HalfMaximalConcentration, Top, Asymmetry, R2 };
            return string.Format(normal, parameters);
        }

        public override double Evaluate(string expression)
        {
            return double.NaN;
        }
    }
}
