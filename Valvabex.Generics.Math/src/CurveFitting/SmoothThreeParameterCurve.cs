/*
 * Extends the three-parameter curve with two sampling modes built on its YatX and XatY.
 * SmoothCallculation maps evenly spaced x values to fitted y. ToSmoothPoints builds a point series
 * by stepping across either the x range or the y range. The constructor keeps references to the
 * input arrays so that the parameterless overloads sample over the original data.
 */
#region

using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;

#endregion

namespace Valvabex.Generics.Math.CurveFitting
{
    /// <summary>
    /// Three-parameter exponential curve that adds range sampling and point series for plotting.
    /// </summary>
    public class SmoothThreeParameterCurve : ThreeParameterCurve
    {
        private double[] _xdata;
        private double[] _ydata;

        public SmoothThreeParameterCurve(double[] xdata, double[] ydata, double step = 0.5)
            : base(xdata, ydata)
        {
            Step = step;
            _xdata = xdata;
            _ydata = ydata;
        }

        public double Step { get; set; }

        /// <summary>
        /// NaN x values are dropped before the range is taken; if nothing is left, Max throws
        /// because the sequence is empty.
        /// </summary>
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

        /// <summary>
        /// The maximum comes first in the parameters. With minX 0, maxX 2 and step 0.5 the keys are
        /// 0, 0.5, 1, 1.5 and 2; a step that is not exact in binary can miss maxX through rounding.
        /// </summary>
        public IDictionary<double, double> SmoothCallculation(double maxX, double minX, double step = 0.5)
        {
            var result = new Dictionary<double, double>();
            for (double x = minX; x <= maxX; x += step)
            {
                result.Add(x, YatX(x));
            }
            return result;
        }

        /// <summary>
        /// Same sampling rules as the five-parameter version. Equal min and max values yield a single
        /// point; NaN min and max values empty the loop.
        /// </summary>
        public IList<Point> ToSmoothPoints(double[] xdata, double[] ydata, double tickCoefficient = 100, bool yInterpolead = false)
        {
            List<double> xxdata = xdata.ToList();
            List<double> yydata = ydata.ToList();
            double maxx = xxdata.Max();
            double maxy = yydata.Max();
            double minx = xxdata.Min();
            double miny = yydata.Min();

            // Each axis is split into tickCoefficient equal steps, so with x from 0 to 10 and 100
            // ticks the x increment is 0.1.
            double xincrement = (maxx - minx)/tickCoefficient;
            double yincrement = (maxy - miny)/tickCoefficient;

            IList<Point> smoothPoints = new List<Point>();

            if (!yInterpolead)
            {
                // XatY is solved only on [0, _xmax], so y values whose root lies outside that
                // range throw.
                double y = miny;
                while (y <= maxy)
                {
                    double x = XatY(y);
                    smoothPoints.Add(new Point(x, y));
                    if (yincrement == 0)
                        break;
                    y += yincrement;
                }
            }
            else
            {
                // When yInterpolead is true only YatX is called, so no root search can fail in
                // this branch.
                double x = minx;
                while (x <= maxx)
                {
                    double y = YatX(x);
                    smoothPoints.Add(new Point(x, y));
                    if (xincrement == 0)
                        break;
                    x += xincrement;
                }
            }
            return smoothPoints;
        }

        /// <summary>
        /// Samples the arrays that were passed to the constructor.
        /// </summary>
        public IList<Point> ToSmoothPoints(double tick = 100, bool yInterpolead = false)
        {
            return ToSmoothPoints(_xdata, _ydata, tick, yInterpolead);
        }
    }
}
