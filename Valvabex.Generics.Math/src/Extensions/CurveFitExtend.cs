/*
 * Samples a fitted curve into point lists and chooses an x step for walking along it. Both
 * generate methods pass their input through GetListByStep, which returns the values unchanged when
 * their count equals the requested count and otherwise yields evenly spaced values from their
 * minimum to their maximum. Each value is then evaluated through the fit's XatY or YatX. GetStepX
 * takes the first and last points as the x bounds, so it expects the points in ascending x order.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Valvabex.Generics.Math.CurveFitting;
using System.Windows;

namespace Valvabex.Generics.Math.Extensions
{
    public static class CurveFitExtend
    {
        /// <summary>
        /// Each point pairs the x that XatY returns with the sampled y, so the points come out in y
        /// sample order.
        /// </summary>
        public static IList<Point> GeneratePointsXatY(this BaseFit fit, IEnumerable<double> yvalues, int totalPointsCount)
        {
            IList<Point> points = new List<Point>();
            foreach (double yvalue in CurveFitExtend.GetListByStep(yvalues, totalPointsCount))
            {
                points.Add(new Point(fit.XatY(yvalue), yvalue));
            }
            return points;
        }

        public static IList<Point> GeneratePointsYatX(this BaseFit fit, IEnumerable<double> xvalues, int totalPointsCount)
        {
             IList<Point> points = new List<Point>();
             foreach (double xvalue in CurveFitExtend.GetListByStep(xvalues, totalPointsCount))
             {
                 points.Add(new Point(xvalue,fit.YatX(xvalue)));
             }
             return points;
        }

        /// <summary>
        /// The step is clamped between range/maxPoints and range/minPoints. Example with x at 0, 1
        /// and 3 and the defaults: the range is 3, the smallest gap is 1 so dxi is 0.25,
        /// range/minPoints is about 0.00293 and dxf is about 0.000183, giving max(0.000183,
        /// min(0.00293, 0.25)) = 0.00293.
        /// </summary>
        public static double GetStepX(this BaseFit fit, IList<Point> points,
            double xInterval = 0, double maxPoints = 16384, double minPoints = 1024)
        {
            if (points.Count < 2)
            {
                return 1;
            }

            var xmin = points.First().X;
            var xmax = points.Last().X;

            // A larger xInterval widens the range used for the caps when the data span is narrower
            // than it.
            var xrange = System.Math.Max(xmax - xmin, xInterval);

            // These two fit types ignore xInterval and the caps and take a fixed 1/64 of the data
            // span, which is 0 when the first and last x are equal.
            if (fit is LinearFit || fit is PointToPointCurve)
            {
                return (xmax - xmin) / 64;
            }

            List<Point> diffPoints = new List<Point>();
            for (int i = 1; i < points.Count; i++)
            {
                var xi = points[i].X;
                var xpre = points[i - 1].X;
                var xdis = xi - xpre;
                // Repeated or decreasing x values give gaps no larger than Double.Epsilon, and
                // these are left out.
                if(xdis > Double.Epsilon)
                {
                    diffPoints.Add(new Point(xdis, points[i].Y - points[i-1].Y));
                }
            }

            // If every consecutive x gap was skipped, for example when all points share one x, the
            // range-based cap is used instead of the smallest gap.
            var dxi = diffPoints.Count > 0 ? diffPoints.Min(p => p.X)/4 : xrange/minPoints;

            var dxf = xrange/maxPoints;
            var step = System.Math.Min(xrange/minPoints, dxi);
            step = System.Math.Max(dxf, step);

            return step;
        }

        static IEnumerable<double> GetListByStep(IEnumerable<double> values, int stepsCount)
        {
            // When the counts match, the input is returned as it is, unsorted. Otherwise an empty
            // input throws when Min is called.
            if (values.Count() == stepsCount)
            {
                return values;
            }
            var vals = values.ToList();
            var min = vals.Min();
            var max = vals.Max();
            return GetListByStep(min, max, stepsCount);
        }

        static IEnumerable<double> GetListByStep(double min, double max, int stepsCount)
        {
            // stepsCount is the number of intervals, so up to stepsCount+1 samples are produced.
            // Example: min 0, max 10 and count 5 give a step of 2 and yield 0, 2, 4, 6, 8, 10.
            var step = (max - min) / stepsCount;
            // Accumulated floating-point addition may stop one sample short of max. When min
            // equals max a single sample is returned.
            if (max <= min)
            {
                yield return min;
                yield break;
            }
            for (double val = min; val <= max; val += step)
            {
                yield return val;
            }
        }
    }
}
