/*
 * Fits a polynomial of the given degree to the data by least squares, all inside the constructor,
 * and keeps the fitted polynomial, the data vectors and the y range. YatX evaluates that
 * polynomial directly. XatY first takes a bracketing pair of x values from the data through
 * Interval, then runs a secant root finder on the polynomial minus the target y.
 */
#region

using System;
using System.Linq;
using CenterSpace.NMath.Core;
using CenterSpace.NMath.Stats;
using CenterSpace.NMath.Analysis;
using Valvabex.Generics.Math.Extensions;

#endregion

namespace Valvabex.Generics.Math.CurveFitting
{
    /// <summary>
    ///   y = a*x ^2 + b*x + c
    /// </summary>
    public class PolynomialFit : BaseFit
    {
        private readonly DoubleVector _xdata;
        private readonly DoubleVector _ydata;
        private readonly double _ymin;
        private readonly double _ymax;
        private readonly Polynomial _yatx;
        private readonly SecantRootFinder _finder;

        public double A
        {
            get { return Coefficients[2]; }
        }

        public double B
        {
            get { return Coefficients[1]; }
        }

        public double C
        {
            get { return Coefficients[0]; }
        }

        /// <summary>
        /// The PolynomialFit coefficients list is ordered lowest power first: C, B, A.
        /// </summary>
        public PolynomialFit(double[] xdata, double[] ydata, int degree = 2)
            : base(xdata, ydata)
        {
            _xdata = new DoubleVector(xdata);
            _ydata = new DoubleVector(ydata);
            var leastSquares = new PolynomialLeastSquares(degree, _xdata, _ydata);
            _yatx = leastSquares.FittedPolynomial;
            Coefficients = _yatx.Coeff.ToList();

            // Total is the spread of the fitted values about the mean of the observed y, not of
            // the observed y themselves.
            double total = NMathFunctions.SumOfSquares(_yatx.Evaluate(_xdata) - NMathFunctions.Mean(_ydata));
            double residual = leastSquares.LeastSquaresSolution.Residuals.TwoNormSquared();
            // R² is explained/(explained+residual). With 8 and 2 it gives 0.8.
            double r2 = total/(total + residual);
            R2 = r2;
            // The y extremes are the starting bounds for the neighbour search in Interval.
            _ymin = _ydata.Min();
            _ymax = _ydata.Max();
            _finder = new SecantRootFinder(RootFinderTolerance);
        }

        #region Overrided methods

        public override double YatX(double x)
        {
            return _yatx.Evaluate(x);
        }

        public override double XatY(double y)
        {
            // The bracket comes from the data points nearest the target in y, so the secant search
            // starts from two observed x values instead of a fixed range.
            Tuple<double, double> interval = Interval(y);
            double x0 = interval.Item1;
            double x1 = interval.Item2;
            double result = 0.0;
            try
            {
                var generic = new OneVariableFunction(x => _yatx.Evaluate(x) - y);
                result = _finder.Find(generic, x0, x1);
                // The secant finder can return without converging, so the flag is checked and a
                // miss becomes an exception instead of an unconverged x.
                if (!_finder.ToleranceMet)
                {
                    throw new InvalidOperationException(string.Format("Failed to find X for Y({0})", y));
                }
            }
            catch (NMathException ex)
            {
                throw new InvalidOperationException("Could not find root.", ex);
            }
            return result;
        }

        public override string ToString(string format)
        {
            // Doubled braces survive the first Format as literal braces. The result is a template
            // whose slot 0 takes the polynomial text and slot 1 takes R2 with the NumberFormat
            // result appended.
            string normal = string.Format("{{0}} R2={{1{0}}}", NumberFormat(format));
            return string.Format(normal, _yatx.ToString(format), R2);
        }

        #endregion

        #region Private methods

        /// <summary>
        /// Picks the data points whose y values are closest below and above the target and returns
        /// their x values as a bracketing interval. When the target is out of range, an index stays
        /// at 0.
        /// </summary>
        private Tuple<double, double> Interval(double y)
        {
            // idx0 ends at the largest observed y below the target and idx1 at the smallest above
            // it. With y data 1, 3, 5 at x 0, 1, 2 and target 4, idx0 ends at 1 and idx1 at 2,
            // giving the interval [1, 2].
            int idx0 = 0;
            int idx1 = 0;
            double min = _ymin;
            double max = _ymax;
            for (int i = 0; i < _ydata.Length; i++)
            {
                double iy = _ydata[i];
                if ((iy >= min) && (iy < y))
                {
                    min = iy;
                    idx0 = i;
                }
                if ((iy <= max) && (iy > y))
                {
                    max = iy;
                    idx1 = i;
                }
            }
            // Min and Max put the pair in order, since the y neighbours need not come in x order.
            var x0 = System.Math.Min(_xdata[idx0], _xdata[idx1]);
            var x1 = System.Math.Max(_xdata[idx0], _xdata[idx1]);
            // Widens a degenerate interval to neighbouring x values. idx1 stops at the last
            // point, as idx0 stops at the first.
            if (x0 == x1)
            {
                while (idx0 > 0 && _xdata[idx0] >= x0)
                {
                    idx0--;
                }
                while (idx1 < _xdata.Length - 1 && _xdata[idx1] <= x1)
                {
                    idx1++;
                }
                x0 = _xdata[idx0];
                x1 = _xdata[idx1];
            }
            return Tuple.Create(x0, x1);
        }

        #endregion

        #region Overrided methods

        /// <summary>
        /// Any expression yields NaN here.
        /// </summary>
        public override double Evaluate(string expression)
        {
            return double.NaN;
        }

        #endregion
    }
}
