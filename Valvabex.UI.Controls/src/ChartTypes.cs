using System;
using System.Collections;
using System.Collections.Generic;
using System.Windows;

namespace Valvabex.UI.Controls
{
    /// <summary>
    /// How SimpleChart draws its series.
    /// </summary>
    public enum ChartType
    {
        LineChart,
        PointLineChart
    }

    /// <summary>
    /// Auto: the axes span the data; Custom: the axes span MinimumX..MaximumX, MinimumY..MaximumY.
    /// </summary>
    public enum RangeType
    {
        Auto,
        Custom
    }

    /// <summary>
    /// Implemented by elements that follow the zoom of the panel holding them.
    /// </summary>
    public interface ITransformInfo
    {
        /// <summary>
        /// Called with the parent's zoom; returns true when the element changed its transform.
        /// </summary>
        bool OnZoomChanged(double scaleX, double scaleY);
    }

    /// <summary>
    /// The chart's data: the items of DataSource as points. A Point item is taken as it is; a
    /// number is the Y value at its index.
    /// </summary>
    internal class DataItems
    {
        private readonly SimpleChart _chart;
        private List<Point> _points = new List<Point>();
        private IEnumerable _dataSource;

        public DataItems(SimpleChart chart)
        {
            _chart = chart;
        }

        public IEnumerable DataSource
        {
            get { return _dataSource; }
            set
            {
                _dataSource = value;
                _points = new List<Point>();
                if (value == null)
                    return;
                foreach (var item in value)
                {
                    if (item is Point)
                        _points.Add((Point)item);
                    else if (item is IConvertible)
                        _points.Add(new Point(_points.Count, Convert.ToDouble(item)));
                }
            }
        }

        public int Count
        {
            get { return _points.Count; }
        }

        public Point? GetItem(int index)
        {
            return index >= 0 && index < _points.Count ? _points[index] : (Point?)null;
        }

        public double MinValueY
        {
            get { return _points.Count == 0 ? 0 : Min(p => p.Y); }
        }

        public double MaxValueY
        {
            get { return _points.Count == 0 ? 0 : Max(p => p.Y); }
        }

        private double Min(Func<Point, double> selector)
        {
            double min = double.MaxValue;
            foreach (var p in _points)
                min = Math.Min(min, selector(p));
            return min;
        }

        private double Max(Func<Point, double> selector)
        {
            double max = double.MinValue;
            foreach (var p in _points)
                max = Math.Max(max, selector(p));
            return max;
        }
    }
}
