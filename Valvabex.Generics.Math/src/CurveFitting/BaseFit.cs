/*
 * Defines the shared shape of a fitted curve: a coefficient list filled by derived constructors,
 * an R2 score, forward and inverse evaluation, and text formatting. The validating constructor
 * checks the input arrays against MinimumRequiredDataCount. That property is virtual, so the
 * derived override is used even though the check runs before the derived constructor body. Create
 * maps a FittingModel value to a concrete fit after checking for null data, and returns the
 * identity line for SimpleMeasurement without reading any data. The sequence overloads of YatX and
 * XatY map lazily onto the per-value abstract methods.
 */
#region

using System;
using System.Collections.Generic;
using System.Linq;
using Valvabex.Generics.Math.Interfaces;

#endregion

namespace Valvabex.Generics.Math.CurveFitting
{
    /// <summary>
    ///   Provides the base-class object definition for most curve-fitting classes.
    /// </summary>
    public abstract class BaseFit : IEvaluateExpression
    {
        #region RootFinderTolerance

        /// <summary>
        /// Convergence tolerance handed to the root finder that ParameterFit uses to invert the
        /// fitted curve in XatY.
        /// </summary>
        protected const double RootFinderTolerance = 1e-6;

        #endregion

        public abstract double YatX(double x);
        public abstract double XatY(double y);

        public int Degree
        {
            // One less than the number of coefficients: a linear fit holding intercept and slope
            // gives 1, and an empty list gives -1.
            get { return Coefficients.Count - 1; }
        }

        public List<double> Coefficients { get; protected set; }

        public double R2 { get; protected set; }

        /// <summary>
        /// Read inside the base constructor, before any derived constructor body has run, so an
        /// override must not depend on values assigned there. FourParameterFit raises it to 4 and
        /// ThreeParameterCurve to 3.
        /// </summary>
        public virtual int MinimumRequiredDataCount
        {
            get { return 2; }
        }

        #region IEvaluateExpression Members

        public abstract string ToString(string format);

        public abstract double Evaluate(string expression);

        #endregion

        #region Static methods

        protected static string NumberFormat(string format)
        {
            // Turns a numeric format such as "F2" into the ":F2" suffix that derived ToString
            // methods splice into placeholders, giving "{0:F2}". A null or empty format yields no
            // suffix, so values use default formatting.
            return string.IsNullOrEmpty(format) ? string.Empty : string.Format(":{0}", format);
        }

        protected BaseFit(double[] xdata, double[] ydata)
        {
            NMathSetup.Initialize();
            // Null arrays count as length zero, so they fail the minimum-count check below with an
            // ArgumentException rather than a NullReferenceException.
            int xlen = xdata == null ? 0 : xdata.Count();
            int ylen = ydata == null ? 0 : ydata.Count();
            string message = null;
            string paramName = "xdata, ydata";
            // Checks run in the order x count, y count, then equal length, and only the first
            // failure is reported. For example, 5 x values and 4 y values pass both minimums of 2,
            // then fail the length check with both parameters named.
            if (xlen < MinimumRequiredDataCount)
            {
                message = "X-axis data must be greater than one.";
                paramName = "xdata";
            }
            else if (ylen < MinimumRequiredDataCount)
            {
                message = "Y-axis data must be greater than one.";
                paramName = "ydata";
            }
            else if (xlen != ylen)
            {
                message = string.Format("X and Y data must have equal dimensions. X count was {0}. Y count was {1}.",
                                        xlen, ylen);
            }
            if (!string.IsNullOrEmpty(message))
            {
                throw new ArgumentException(message, paramName);
            }
            // Starts empty; each derived constructor appends its fitted coefficients.
            Coefficients = new List<double>();
        }

        /// <summary>
        /// Skips both validation and the setup call; used where coefficients are assigned directly,
        /// as in the identity LinearFit.
        /// </summary>
        protected BaseFit()
        {
            Coefficients = new List<double>();
        }

        /// <summary>
        /// Gets the Y-at-X for a collection.
        /// </summary>
        /// <param name="x">The X-axis data collection.</param>
        /// <returns>Y-axis calculation result.</returns>
        public IEnumerable<double> YatX(IEnumerable<double> x)
        {
            // Deferred: nothing is evaluated until the result is enumerated, and each enumeration
            // evaluates every point again.
            return x.Select(n => YatX(n));
        }

        /// <summary>
        /// Gets the X-at-Y for a collection.
        /// </summary>
        /// <param name="y">The Y-axis data collection.</param>
        /// <returns>X-axis calculation result.</returns>
        public IEnumerable<double> XatY(IEnumerable<double> y)
        {
            // Also deferred, so any exception from an override's XatY surfaces while the caller
            // enumerates, not here.
            return y.Select(n => XatY(n));
        }

        #endregion

        #region Overrided methods

        public override string ToString()
        {
            // A null format makes NumberFormat add no specifier.
            return ToString(null);
        }

        #endregion

        #region Factory methods

        /// <summary>
        /// Creates a curve-fitting model by name.
        /// </summary>
        /// <param name="model">Curve fitting models by name.</param>
        /// <param name="xdata">Collection of x-axis values.</param>
        /// <param name="ydata">Collection of y-axis values.</param>
        /// <returns>A BaseFit instance.</returns>
        public static BaseFit Create(FittingModel model = FittingModel.SimpleMeasurement, double[] xdata = null, double[] ydata = null)
        {
            // SimpleMeasurement ignores xdata and ydata and returns the parameterless LinearFit,
            // which has slope 1, intercept 0 and R2 1.
            if (model == FittingModel.SimpleMeasurement)
            {
                return (new LinearFit());
            }
            // The null checks come after the SimpleMeasurement case, so that model accepts the
            // default null arrays.
            if (xdata == null)
            {
                throw new ArgumentNullException("xdata", "X-axis data cannot be null.");
            }
            if (ydata == null)
            {
                throw new ArgumentNullException("ydata", "Y-axis data cannot be null.");
            }
            switch (model)
            {
                case FittingModel.Linear:
                    return (new LinearFit(xdata, ydata));
                case FittingModel.Quadratic:
                    return (new PolynomialFit(xdata, ydata, 2));
                case FittingModel.Cubic:
                    return (new PolynomialFit(xdata, ydata, 3));
                case FittingModel.TwoParameter:
                    return (new TwoParameterFit(xdata, ydata));
                case FittingModel.FourParameterSimple:
                    return (new FourParameterFit(xdata, ydata));
                // Reached by every FittingModel value without a case above; the message includes
                // the value's enum name.
                default:
                    throw new ArgumentException(string.Format("Unexpected FittingModel parameter: {0}",
                                                              Enum.GetName(typeof (FittingModel), model)), "model");
            }
        }

        #endregion
    }
}
