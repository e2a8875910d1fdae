/*
 * Fits a four-parameter logistic curve by passing NMath's FourParameterLogisticFunc to
 * ParameterFit, which performs the least-squares fit and the inverse lookup. The constructor
 * builds a start guess from the data, records the largest x as the upper bound for XatY, and fits
 * once; the getters then read the solution by coefficient index. The static Evaluate computes the
 * same function from explicit values without any fitting.
 */
using System;
using System.Linq;
using CenterSpace.NMath.Analysis;
using CenterSpace.NMath.Core;
using CenterSpace.NMath.Stats;

namespace Valvabex.Generics.Math.CurveFitting
{
    public class FourParameterFit : ParameterFit
    {
        public FourParameterFit(double[] xdata, double[] ydata) : base(xdata, ydata, AnalysisFunctions.FourParameterLogisticFunc)
        {
            // The base constructor has already required at least four x and four y values, so
            // First, Last, Min and Max here never see an empty array.
            var bottom = ydata.FirstOrDefault();
            var top = ydata.LastOrDefault();
            double min = xdata.Min();
            double max = _xmax = xdata.Max();
            var hamc = CalculateInitialHalfMaximalConcentration(min, max);
            var slope = 1.0;
            var start = new DoubleVector(new[] { bottom, slope, hamc, top });
            CalculateCoefficients(xdata, ydata, start);
        }

        /// <summary>
        /// Midpoint of the x range: xmin 0 and xmax 10 give 5.
        /// </summary>
        public static double CalculateInitialHalfMaximalConcentration(double xmin, double xmax)
        {
            return xmin + ((xmax - xmin) / 2.0);
        }

        public static double Evaluate(double bottom, double top, double fifty, double slope, double x)
        {
            // Vector positions 0 to 3 carry top, slope, fifty and bottom, which are the indices
            // the Top, Slope, HalfMaximalConcentration and Bottom getters read.
            return AnalysisFunctions.FourParameterLogisticFunc.Invoke(new DoubleVector(new[] { top, slope, fifty, bottom }), x);
        }

        #region IBaseFit Members

        public override int MinimumRequiredDataCount
        {
            get { return 4; }
        }

        public double Bottom
        {
            get { return Coefficients[3]; }
        }

        public double Top
        {
            get { return Coefficients[0]; }
        }

        public double HalfMaximalConcentration
        {
            get { return Coefficients[2]; }
        }

        public double Slope
        {
            get { return Coefficients[1]; }
        }

        public override string ToString(string format)
        {
            // With format "F2" this builds "{0:F2} + ({1:F2} - {0:F2}) / (1 + (x/{3:F2})^{2:F2})
            // R2={4:F2}", which is filled from Bottom, Top, Slope, HalfMaximalConcentration and R2
            // in that order.
            string normal = string.Format("{{0{0}}} + ({{1{0}}} - {{0{0}}}) / (1 + (x/{{3{0}}})^{{2{0}}}) R2={{4{0}}}", NumberFormat(format));
            object[] parameters = { Bottom, Top, Slope, HalfMaximalConcentration, R2 };
            return string.Format(normal, parameters);
        }

        public override double Evaluate(string expression)
        {
            return double.NaN;
        }

        #endregion
    }
}
