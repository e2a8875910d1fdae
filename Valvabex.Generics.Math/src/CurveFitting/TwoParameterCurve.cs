using System;

namespace Valvabex.Generics.Math.CurveFitting
{
    public class TwoParameterCurve : TwoParameterFit
    {
        public TwoParameterCurve(double[] xdata, double[] ydata) : base(xdata, ydata)
        {
        }

        /// <summary>
        /// Evaluate X at a specified Y-value
        /// </summary>
        /// <param name="y"></param>
        /// <returns></returns>
        public double EvaluateX(double y)
        {
            var bmax = Bmax;
            var kd = Kd;
            // Inverse of Bmax*x/(Kd+x). With Bmax 10, Kd 2 and y 5, x is 2. When y equals Bmax the
            // result is infinite.
            var x = kd * y / (bmax - y);
            return x;
        }
    }
}
