/*
 * Adds evenly spaced sampling to a CubicCurve. Each SmoothCallculation overload reduces to
 * evaluating YatX from the smallest to the largest x in fixed steps, and returns a dictionary from
 * x to fitted y. The constructor keeps references to the input arrays, so the parameterless
 * overload can sample the original x range.
 */
#region

using System;
using System.Collections.Generic;
using System.Linq;

#endregion

namespace Valvabex.Generics.Math.CurveFitting
{
    public class SmoothCubicCurve : CubicCurve
    {
        private double[] _xdata;
        private double[] _ydata;

        public SmoothCubicCurve(double[] xdata, double[] ydata, double step = 0.5)
            : base(xdata, ydata)
        {
            Step = step;
            _xdata = xdata;
            _ydata = ydata;
        }

        public double Step { get; set; }

        public IDictionary<double, double> SmoothCallculation(double step = 0.5)
        {
            // NaN values are dropped before the range is taken; if every x is NaN, Max throws
            // InvalidOperationException on the empty array.
            var xData = _xdata.Where(x => !(double.IsNaN(x))).ToArray();
            double maxX = xData.Max();
            double minX = xData.Min();
            return SmoothCallculation(maxX, minX, step);
        }

        public IDictionary<double, double> SmoothCallculation(double[] xdata, double step = 0.5)
        {
            var xData = xdata.Where(x => !(double.IsNaN(x))).ToArray();
            double maxX = xData.Max();
            double minX = xData.Min();
            return SmoothCallculation(maxX, minX, step);
        }

        public IDictionary<double, double> SmoothCallculation(double maxX, double minX, double step = 0.5)
        {
            var result = new Dictionary<double, double>();
            // Step must be positive for the loop to end. For example, minX 0, maxX 2 and step 0.5
            // yield keys 0, 0.5, 1, 1.5 and 2. Note that maxX comes before minX in the signature.
            for (double x = minX; x <= maxX; x += step)
            {
                result.Add(x, YatX(x));
            }
            return result;
        }
    }
}
