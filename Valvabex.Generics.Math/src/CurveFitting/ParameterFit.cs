/*
 * Shared machinery for fits to a nonlinear model function. CalculateCoefficients runs a
 * Levenberg–Marquardt fit from a caller-supplied start vector and stores the solution and R2; YatX
 * then evaluates the model with that solution. XatY inverts the curve numerically with a Ridders
 * root finder bracketed on 0 to _xmax, which derived constructors set before fitting.
 */
using System;
using CenterSpace.NMath.Analysis;
using CenterSpace.NMath.Core;

namespace Valvabex.Generics.Math.CurveFitting
{
    public abstract class ParameterFit : BaseFit
    {
        protected readonly Func<DoubleVector, double, double> _func;
        protected readonly RiddersRootFinder _finder;
        /// <summary>
        /// Null until CalculateCoefficients runs, and YatX reads it.
        /// </summary>
        protected DoubleVector _solution;
        protected double _xmax;

        protected ParameterFit(double[] xdata, double[] ydata, Func<DoubleVector, double, double> func) : base(xdata, ydata)
        {
            _func = func;
            _finder = new RiddersRootFinder(RootFinderTolerance);
        }

        protected void CalculateCoefficients(double[] xdata, double[] ydata, DoubleVector start)
        {
            var x = new DoubleVector(xdata);
            var y = new DoubleVector(ydata);
            var fitter = new OneVariableFunctionFitter<LevenbergMarquardtMinimizer>(_func);
            _solution = fitter.Fit(x, y, start);
            // Appends rather than replaces, so calling this method twice would leave both
            // solutions in the list.
            Coefficients.AddRange(_solution);
            if (y.Length < 2)
            {
                throw new ArgumentException("Y-data vector must have at least 2 values");
            }
            // Example: y = {1, 2, 3} has mean 2 and SST 2. If every y is equal, SST is 0 and R2
            // becomes NaN or negative infinity.
            var sst = NMathFunctions.SumOfSquares(y - NMathFunctions.Mean(y));
            var sse1 = fitter.Minimizer.FinalResidual;
            // FinalResidual is squared to get SSE. SST is the sum of squares of y centred
            // on the mean.
            var sse2 = sse1 * sse1;
            var r2 = 1.0 - (sse2 / sst);
            R2 = r2;
        }

        public override double YatX(double x)
        {
            return _func(_solution, x);
        }

        public override double XatY(double y)
        {
            // The root of YatX(x) − y is the x whose fitted value equals y. The search is limited
            // to [0, _xmax], and finder failures are rethrown as InvalidOperationException with
            // the original exception as the inner one.
            Func<double, double> func = (x => YatX(x) - y);
            try
            {
                return _finder.Find(func, 0.0, _xmax);
            }
            catch (NMathException ex)
            {
                throw new InvalidOperationException("Could not find root.", ex);
            }
        }
    }
}
