/*
 * Hosts the chart's geometry in a Grid that reports a zero desired size, and overlays circles at
 * the line vertices when VerticesVisibility is Visible. It finds the owning SimpleChart once,
 * reads the figures of the chart's Lines, and adds or removes one EllipseGeometry group in the
 * GeometryGroup of the chart's GraphPath. Vertices are rebuilt only on visibility changes and on
 * Loaded.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace Valvabex.UI.Controls
{
    internal class SimpleChartPane : Grid
    {
        private SimpleChart _chart;
        private PathGeometry _vertices;

        public SimpleChartPane()
        {
            this.Loaded += SimpleChartPane_Loaded;
        }

        /// <summary>
        /// Children are still measured by the base call, but reporting zero lets the pane take
        /// whatever size its parent arranges.
        /// </summary>
        protected override System.Windows.Size MeasureOverride(System.Windows.Size constraint)
        {
            base.MeasureOverride(constraint);
            return new System.Windows.Size(0, 0);
        }

        public static readonly DependencyProperty VerticesVisibilityProperty =
            DependencyProperty.Register("VerticesVisibility", typeof(Visibility), typeof(SimpleChartPane), new FrameworkPropertyMetadata(new PropertyChangedCallback(OnVerticesVisibilityChanged)));
        private static void OnVerticesVisibilityChanged(DependencyObject target, DependencyPropertyChangedEventArgs e)
        {
            (target as SimpleChartPane).OnVerticesVisibilityChanged();
        }
        public Visibility VerticesVisibility
        {
            get
            {
                return (Visibility)GetValue(VerticesVisibilityProperty);
            }
            set
            {
                SetValue(VerticesVisibilityProperty, value);
            }
        }
        protected virtual void OnVerticesVisibilityChanged()
        {
            // The chart is looked up through GetVisualParent only once and then cached.
            if (_chart == null)
                _chart = this.GetVisualParent<SimpleChart>();
            if (VerticesVisibility == Visibility.Visible)
            {
                CreateVertices();
            }
            else
            {
                RemoveVertices();
            }
        }

        private void CreateVertices()
        {
            // Old circles are removed first so repeated calls don't stack groups.
            RemoveVertices();

            if (_chart == null || _chart.Lines == null || Children.Count == 0)
                return;

            _vertices = new PathGeometry();

            if (_chart.GraphPath == null || _chart.GraphPath.Data == null || _chart.Lines == null)
                return;

            double chartRadius = _chart.GraphPointRadius;
            // Converts the radius from pane pixels into geometry units, because Stretch.Fill
            // scales by pane size over bounds. For example, bounds width 4, pane width 200 and
            // radius 2 give 0.04.
            double radiusRatioX = _chart.Lines.Bounds.Width / ActualWidth;
            double radiusRatioY = _chart.Lines.Bounds.Height / ActualHeight;

            double radiusX = chartRadius * radiusRatioX;
            double radiusY = chartRadius * radiusRatioY;

            _vertices.Clear();

            // Each figure's start point gets a circle; the last segment's end point is added
            // separately, since no figure starts there.
            foreach (var figure in _chart.Lines.Figures)
            {
                _vertices.AddGeometry(new EllipseGeometry(figure.StartPoint, radiusX, radiusY));
            }

            int lastIndex = _chart.Lines.Figures.Count - 1;
            if (lastIndex >= 0)
            {
                _vertices.AddGeometry(new EllipseGeometry((_chart.Lines.Figures[lastIndex].Segments[0] as LineSegment).Point, radiusX, radiusY));
            }

            GeometryGroup g = _chart.GraphPath.Data as GeometryGroup;
            if (g == null)
                return;
            g.Children.Add(_vertices);
        }

        private void RemoveVertices()
        {
            if (_chart == null || _chart.Lines == null || _vertices == null || Children.Count == 0)
                return;

            if (_chart.GraphPath == null || _chart.GraphPath.Data == null)
                return;

            GeometryGroup g = _chart.GraphPath.Data as GeometryGroup;
            if (g == null)
                return;
            g.Children.Remove(_vertices);
        }

        private void SimpleChartPane_Loaded(object sender, RoutedEventArgs e)
        {
            if (VerticesVisibility == Visibility.Visible)
                OnVerticesVisibilityChanged();
        }
    }
}
