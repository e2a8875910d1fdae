/*
 * Adds sampling helpers to a FiveParameterCurve. SmoothCallculation works as in the cubic variant,
 * stepping x across the NaN-free data range and mapping each x to YatX. ToSmoothPoints returns WPF
 * points instead, dividing the data range into tickCoefficient equal increments. It then either
 * steps y and solves for x with XatY, or steps x and evaluates YatX. The overloads without data
 * arguments reuse the arrays captured by the constructor.
 */
#region

using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;

#endregion

namespace Valvabex.Generics.Math.CurveFitting
{
    public class SmoothFiveParameterCurve : FiveParameterCurve
    {
        private double[] _xdata;
        private double[] _ydata;

        public SmoothFiveParameterCurve(double[] xdata, double[] ydata, double step = 0.5)
            : base(xdata, ydata)
        {
            Step = step;
            _xdata = xdata;
            _ydata = ydata;
        }

        public double Step { get; set; }

        public IDictionary<double, double> SmoothCallculation(double step = 0.5)
        {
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
            for (double x = minX; x <= maxX; x += step)
            {
                // A positive step is required for the loop to end; the keys then strictly
                // increase, so Add never meets a duplicate.
                result.Add(x, YatX(x));
            }
            return result;
        }

        public IList<Point> ToSmoothPoints(double[] xdata, double[] ydata, double tickCoefficient = 100, bool yInterpolead = false)
        {
            List<double> xxdata = xdata.ToList();
            List<double> yydata = ydata.ToList();
            double maxx = xxdata.Max();
            double maxy = yydata.Max();
            double minx = xxdata.Min();
            double miny = yydata.Min();

            // If all values are equal the increment is zero and the matching loop adds one point. NaN
            // data makes the comparisons false, so no points are added.
            double xincrement = (maxx - minx)/tickCoefficient;
            // For example, x from 0 to 10 with tickCoefficient 100 gives an x increment of 0.1,
            // which is about 101 samples.
            double yincrement = (maxy - miny)/tickCoefficient;

            IList<Point> smoothPoints = new List<Point>();

            // When yInterpolead is false, the curve is sampled along y and each x comes from XatY,
            // so any failure of the inverse propagates out of this method. When it is true, the
            // curve is sampled along x.
            if (!yInterpolead)
            {
                double y = miny;
                while (y <= maxy)
                {
                    double x = XatY(y);
                    smoothPoints.Add(new Point(x, y));
                    if (yincrement == 0) break;
                    y += yincrement;
                }
            }
            else
            {
                double x = minx;
                while (x <= maxx)
                {
                    double y = YatX(x);
                    smoothPoints.Add(new Point(x, y));
                    if (xincrement == 0) break;
                    x += xincrement;
                }
            }
            return smoothPoints;
        }

        public IList<Point> ToSmoothPoints(double tick = 100, bool yInterpolead = false)
        {
            // Uses the arrays captured at construction.
            return ToSmoothPoints(_xdata, _ydata, tick, yInterpolead);
        }
    }
}
