/*
 * Joins the data points, sorted by x, with straight lines. YatX interpolates inside the segment
 * around x, and XatY inside the first segment whose y span holds y.
 */
using System;
using System.Linq;

namespace Valvabex.Generics.Math.CurveFitting
{
    /// <summary>
    ///   Straight segments between consecutive data points (ordered by x).
    /// </summary>
    public class PointToPointCurve : BaseFit
    {
        private readonly double[] _xdata;
        private readonly double[] _ydata;

        public PointToPointCurve(double[] xdata, double[] ydata) : base(xdata, ydata)
        {
            var points = xdata.Zip(ydata, Tuple.Create).OrderBy(p => p.Item1).ToArray();
            _xdata = points.Select(p => p.Item1).ToArray();
            _ydata = points.Select(p => p.Item2).ToArray();
            // The curve passes through every point, so R2 is 1.
            R2 = 1;
        }

        public override double YatX(double x)
        {
            // Outside the data the first or last segment is extended.
            int i = 1;
            // Stops at the first point with x at or above the argument, never past the last index.
            // For x data 0, 10, 20: x = 15 uses 10–20, x = -5 extends 0–10, and x = 25 extends
            // 10–20.
            while (i < _xdata.Length - 1 && x > _xdata[i])
            {
                i++;
            }
            return Interpolate(x, _xdata[i - 1], _xdata[i], _ydata[i - 1], _ydata[i]);
        }

        public override double XatY(double y)
        {
            // The first segment whose y span holds y gives the answer.
            for (int i = 1; i < _ydata.Length; i++)
            {
                if (System.Math.Min(_ydata[i - 1], _ydata[i]) <= y && y <= System.Math.Max(_ydata[i - 1], _ydata[i]))
                {
                    // A flat segment gives its left x, which also avoids a zero divisor. When the
                    // y data rise and then fall, the earlier segment wins.
                    return _ydata[i] == _ydata[i - 1] ? _xdata[i - 1] : Interpolate(y, _ydata[i - 1], _ydata[i], _xdata[i - 1], _xdata[i]);
                }
            }
            throw new InvalidOperationException(string.Format("Failed to find X for Y({0})", y));
        }

        private static double Interpolate(double v, double v0, double v1, double r0, double r1)
        {
            return r0 + (r1 - r0) * (v - v0) / (v1 - v0);
        }

        public override string ToString(string format)
        {
            string point = string.Format("({{0{0}}}, {{1{0}}})", NumberFormat(format));
            return string.Join(" - ", _xdata.Select((x, i) => string.Format(point, x, _ydata[i])));
        }

        public override double Evaluate(string expression)
        {
            return double.NaN;
        }
    }
}
