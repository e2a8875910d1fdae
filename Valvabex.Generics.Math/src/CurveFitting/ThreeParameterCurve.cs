/*
 * Fits a three-parameter exponential model through ParameterFit, using NMath's
 * ThreeParameterExponentialFunc as the fitting function and starting from the first y, 1 and the
 * last y. After fitting, YatX evaluates f·e^(a·x) + b directly from the three coefficients rather
 * than through the fitting function. The inherited XatY inverts that by a root search up to the
 * largest x.
 */
#region

using System;
using System.Linq;
using CenterSpace.NMath.Analysis;
using CenterSpace.NMath.Core;
using Valvabex.Generics.Math.Extensions;

#endregion

namespace Valvabex.Generics.Math.CurveFitting
{
    /// <summary>
    /// ThreeParameterCurve
    /// </summary>
    public class ThreeParameterCurve : ParameterFit
    {
        public ThreeParameterCurve(double[] xdata, double[] ydata) : base(xdata, ydata, ThreeParameterFunctionExp)
        {
            double vshift = ydata.FirstOrDefault();
            double slope = 1;
            double scaling = ydata.LastOrDefault();
            // Upper bound for the inherited XatY search. It is set before fitting, and the base
            // constructor has already required at least three values.
            _xmax = xdata.Max();
            var start = new DoubleVector(new[] { vshift, slope, scaling });
            CalculateCoefficients(xdata, ydata, start);
        }

        #region IBaseFit Members

        public override int MinimumRequiredDataCount
        {
            get { return 3; }
        }

        public double Slope
        {
            get { return Coefficients[2]; }
        }

        public double Vshift
        {
            get { return Coefficients[0]; }
        }

        public double Scaling
        {
            get { return Coefficients[1]; }
        }

        #endregion

        private static double ThreeParameterFunctionExp(DoubleVector p, double x)
        {
            //ThreeParameterExponentialFunc，3参数增函数
            return AnalysisFunctions.ThreeParameterExponentialFunc.Invoke(p, x);
        }

        private static double ThreeParameterFunctionSine(DoubleVector p, double x)
        {
            //ThreeParameterSineFunc，3参数正弦函数
            return AnalysisFunctions.ThreeParameterSineFunc.Invoke(p, x);
        }

        public override double YatX(double x)
        {
            double f = Coefficients[0];
            double a = Coefficients[1];
            double b = Coefficients[2];
            // Coefficients 0, 1 and 2 act as multiplier, exponent rate and offset: 2, 0.5 and 1 at
            // x = 0 give 2·1 + 1 = 3.
            return f*System.Math.Exp(a*x) + (b);
        }

        public override string ToString(string format)
        {
            string normal = string.Format("{{0{0}}} * e^({{1{0}}}x) + {{2{0}}} R2={{3{0}}}", NumberFormat(format));
            // Vshift, Scaling and Slope read coefficients 0, 1 and 2, so the printed expression
            // follows the same order as YatX.
            object[] parameters = { Vshift, Scaling, Slope, R2 };
            return string.Format(normal, parameters);
        }

        public override double Evaluate(string expression)
        {
            return double.NaN;
        }
    }
}
