#region

using System;
using CenterSpace.NMath.Core;
using CenterSpace.NMath.Stats;

#endregion

namespace Valvabex.Generics.Math.CurveFitting
{
    /// <summary>
    ///   y = slope*x+intercept
    /// </summary>
    public class LinearFit : BaseFit
    {
        /// <summary>
        ///   Constructs a linear fit to the given (x,y) data points.
        /// </summary>
        /// <param name="xdata">A vector of x data values.</param>
        /// <param name="ydata">A vector of y data values corresponding to the x data values.</param>
        public LinearFit(double[] xdata, double[] ydata) : base(xdata, ydata)
        {
            var x = new DoubleMatrix(new DoubleVector(xdata));
            var y = new DoubleVector(ydata);

            var a = new LinearRegression(x, y, true);
            var r = new LinearRegressionAnova(a);

            Coefficients.Add(a.Parameters[0]);
            Coefficients.Add(a.Parameters[1]);

            R2 = r.RSquared;
        }

        public LinearFit()
        {
            Coefficients.Add(0);
            Coefficients.Add(1);
            R2 = 1;
        }

        /// <summary>
        ///   Gets the slope.
        /// </summary>
        public double Slope
        {
            get { return Coefficients[1]; }
        }

        /// <summary>
        ///   Gets the Y intercept at X=0.
        /// </summary>
        public double Intercept
        {
            get { return Coefficients[0]; }
        }

        #region Overrided methods

        public override double YatX(double x)
        {
            // Intercept is coefficient 0 and slope is coefficient 1, matching the regression
            // parameter order with the intercept included.
            return (Slope*x) + Intercept;
        }

        public override double XatY(double y)
        {
            // A zero slope returns infinity or NaN and does not throw.
            return (y - Intercept)/(Slope);
        }

        public override string ToString(string format)
        {
            double b = Intercept;
            string sign = b < 0 ? "-" : "+";
            // The sign is placed in the format and the intercept is printed as an absolute value,
            // so the output reads "2x - 3" rather than "2x + -3".
            string normal = string.Format("{{0{0}}}x {1} {{1{0}}} R2={{2{0}}}", NumberFormat(format), sign);
            return string.Format(normal, Slope, System.Math.Abs(b), R2);
        }

        #endregion

        #region Overrided methods

        public override double Evaluate(string expression)
        {
            return double.NaN;
        }

        #endregion
    }
}
