/*
 * Draws a series of data items as connected line segments inside a templated WPF control, and
 * works out whether its axes should show. Most property changes funnel into DrawChart. DrawChart
 * rebuilds a single Path inside the template part named ChartPane from the Items collection. The
 * template parts are found only in OnApplyTemplate, so a draw before that point does nothing. The
 * Loaded handler and OnZoomChanged build the graph when none exists yet. The render-size override
 * and the Loaded handler recompute AxesVisibilityResolved from the size, the item counts and
 * ShowAxes. OnZoomChanged records the zoom factor and counters it with an inverse LayoutTransform.
 */
using System;
using System.Collections;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Shapes;

namespace Valvabex.UI.Controls
{
    /// <summary>
    /// Only DefaultStyleKey is set here, so the visual tree comes from the theme template, which is
    /// expected to supply panels named ChartPane, XAxisPane and YAxisPane.
    /// </summary>
    public class SimpleChart : Control, ITransformInfo
    {
        private const int TickmarkLength = 5;
        private Panel _xAxisPane;
        private Panel _yAxisPane;
        /// <summary>
        /// Holds the segment geometry from the last DrawGraph call. Each redraw replaces it with a
        /// new object rather than clearing it, and SimpleChartPane reads its figures to place
        /// vertex circles.
        /// </summary>
        private PathGeometry _lines;

        /// <summary>
        /// A new source is handed to Items, and the chart is redrawn even when the result is empty,
        /// so a null or empty source also blanks the pane.
        /// </summary>
        public static readonly DependencyProperty DataSourceProperty =
            DependencyProperty.Register("DataSource", typeof(IEnumerable), typeof(SimpleChart), new PropertyMetadata(null, OnDataSourceChanged));

        /// <summary>
        /// ExpectedItemsCount reserves horizontal slots for items not yet present. It also raises
        /// the IsTooSmall threshold and keeps the axes collapsed in Auto range until that many
        /// items exist.
        /// </summary>
        public static readonly DependencyProperty ExpectedItemsCountProperty =
            DependencyProperty.Register("ExpectedItemsCount", typeof(int), typeof(SimpleChart), new PropertyMetadata(0, OnExpectedItemsCountChanged));

        public static readonly DependencyProperty ChartTypeProperty =
            DependencyProperty.Register("ChartType", typeof(ChartType), typeof(SimpleChart), new PropertyMetadata(ChartType.LineChart, OnChartTypeChanged));

        /// <summary>
        /// These bounds matter only when RangeType is Custom, so their callbacks skip the redraw in
        /// Auto mode.
        /// </summary>
        public static readonly DependencyProperty MinimumXProperty =
           DependencyProperty.Register("MinimumX", typeof(double), typeof(SimpleChart), new PropertyMetadata(0.0, OnMinimumXChanged));

        public static readonly DependencyProperty MaximumXProperty =
            DependencyProperty.Register("MaximumX", typeof(double), typeof(SimpleChart), new PropertyMetadata(0.0, OnMaximumXChanged));

        public static readonly DependencyProperty MinimumYProperty =
            DependencyProperty.Register("MinimumY", typeof(double), typeof(SimpleChart), new PropertyMetadata(0.0, OnMinimumYChanged));

        public static readonly DependencyProperty MaximumYProperty =
            DependencyProperty.Register("MaximumY", typeof(double), typeof(SimpleChart), new PropertyMetadata(0.0, OnMaximumYChanged));

        public static readonly DependencyProperty RangeTypeProperty =
            DependencyProperty.Register("RangeType", typeof(RangeType), typeof(SimpleChart), new PropertyMetadata(RangeType.Auto, OnRangeTypeChanged));

        public static readonly DependencyProperty GraphOffsetProperty =
            DependencyProperty.Register("GraphOffset", typeof(Thickness), typeof(SimpleChart), new PropertyMetadata(new Thickness(0), OnGraphOffsetChanged));

        public static readonly DependencyProperty GraphStrokeProperty =
            DependencyProperty.Register("GraphStroke", typeof(Brush), typeof(SimpleChart), new PropertyMetadata(Brushes.Black, OnGraphStrokeChanged));

        public static readonly DependencyProperty GraphFillProperty =
            DependencyProperty.Register("GraphFill", typeof(Brush), typeof(SimpleChart), new PropertyMetadata(Brushes.Black, OnGraphFillChanged));

        public static readonly DependencyProperty GraphThicknessProperty =
            DependencyProperty.Register("GraphThickness", typeof(double), typeof(SimpleChart), new PropertyMetadata(1.0, OnGraphThicknessChanged));

        /// <summary>
        /// The radius is in pane pixels; SimpleChartPane converts it into geometry units before it
        /// adds vertex circles.
        /// </summary>
        public static readonly DependencyProperty GraphPointRadiusProperty =
            DependencyProperty.Register("GraphPointRadius", typeof(double), typeof(SimpleChart), new PropertyMetadata(2.0, OnGraphPointRadiusChanged));

        public static readonly DependencyProperty IsUniformProperty =
            DependencyProperty.Register("IsUniform", typeof(bool), typeof(SimpleChart), new PropertyMetadata(true, OnIsUniformChanged));

        public static readonly DependencyProperty ShowAxesProperty =
            DependencyProperty.Register("ShowAxes", typeof(bool), typeof(SimpleChart), new PropertyMetadata(false, OnShowAxesChanged));

        public static readonly DependencyProperty HorizontalTickmarksProperty =
            DependencyProperty.Register("HorizontalTickmarks", typeof(int), typeof(SimpleChart), new PropertyMetadata(0, OnHorizontalTickmarksChanged));

        public static readonly DependencyProperty VerticalTickmarksProperty =
            DependencyProperty.Register("VerticalTickmarks", typeof(int), typeof(SimpleChart), new PropertyMetadata(0, OnVerticalTickmarksChanged));

        public static readonly DependencyProperty LabelsFontSizeProperty =
            DependencyProperty.Register("LabelsFontSize", typeof(double), typeof(SimpleChart), new PropertyMetadata(8.0, OnLabelsFontSizeChanged));

        /// <summary>
        /// Unlike ShowAxes, this value is computed: ShowHideAxes writes it by combining ShowAxes
        /// with the size check and the completeness check.
        /// </summary>
        public static readonly DependencyProperty AxesVisibilityResolvedProperty
            = DependencyProperty.Register("AxesVisibilityResolved", typeof(Visibility), typeof(SimpleChart), new FrameworkPropertyMetadata(Visibility.Visible, OnAxesVisibilityResolvedChanged));


        static SimpleChart()
        {
            // Points default style lookup at SimpleChart so its theme template is applied. Without
            // a template, GetTemplateChild finds no panes and nothing is drawn.
            DefaultStyleKeyProperty.OverrideMetadata(typeof(SimpleChart), new FrameworkPropertyMetadata(typeof(SimpleChart)));
        }

        public SimpleChart()
        {
            this.Loaded += SimpleChart_Loaded;
            // Items must exist before any DataSource callback runs, because OnDataSourceChanged
            // writes to Items.DataSource without a null check. XAML property values are assigned
            // only after the constructor.
            Items = new DataItems(this);
        }

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            // The as casts leave a part null when the template lacks it or it isn't a Panel.
            // DrawChart and ShowHideAxes then skip their work instead of throwing.
            ChartPane = GetTemplateChild("ChartPane") as Panel;
            XAxisPane = GetTemplateChild("XAxisPane") as Panel;
            YAxisPane = GetTemplateChild("YAxisPane") as Panel;
        }
        protected override void OnRenderSizeChanged(SizeChangedInfo sizeInfo)
        {
            // Size changes before Loaded are ignored; the Loaded handler does the first draw and
            // the first axes check.
            if (IsLoaded)
            {
                ShowHideAxes(sizeInfo.NewSize);
                // A redraw happens only when a graph exists and the last measured desired size
                // exceeds the new size.
                if (MustRefresh(sizeInfo.NewSize))
                {
                    DrawChart();
                }
            }
            base.OnRenderSizeChanged(sizeInfo);
        }

        /// <summary>
        /// Gets / sets data source
        /// </summary>
        public IEnumerable DataSource
        {
            get
            {
                return (IEnumerable)GetValue(DataSourceProperty);
            }
            set
            {
                SetValue(DataSourceProperty, value);
            }
        }

        /// <summary>
        /// Raised when DataSource property changes
        /// </summary>
        /// <param name="d"></param>
        /// <param name="e"></param>
        private static void OnDataSourceChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            SimpleChart chart = d as SimpleChart;
            // Passing false forces DrawGraph even with zero items, so ChartPane is cleared when
            // the new source is null or empty.
            chart.Items.DataSource = e.NewValue as IEnumerable;
            chart.DrawChart(false);
        }

        /// <summary>
        /// Gets / sets expected count of items to display
        /// </summary>
        public int ExpectedItemsCount
        {
            get
            {
                return (int)GetValue(ExpectedItemsCountProperty);
            }
            set
            {
                SetValue(ExpectedItemsCountProperty, value);
            }
        }

        /// <summary>
        /// Raised when ExpectedItemsProperty changes
        /// </summary>
        /// <param name="d"></param>
        /// <param name="e"></param>
        private static void OnExpectedItemsCountChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            SimpleChart chart = d as SimpleChart;
            chart.DrawChart();
        }

        /// <summary>
        /// Gets / sets type of chart to display
        /// </summary>
        public ChartType ChartType
        {
            get
            {
                return (ChartType)GetValue(ChartTypeProperty);
            }
            set
            {
                SetValue(ChartTypeProperty, value);
            }
        }

        /// <summary>
        /// Raised when ChartType property changes
        /// </summary>
        /// <param name="d"></param>
        /// <param name="e"></param>
        private static void OnChartTypeChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            SimpleChart chart = d as SimpleChart;
            chart.DrawChart();
        }

        /// <summary>
        /// Gets / sets value representing minimum value in X
        /// </summary>
        public double MinimumX
        {
            get
            {
                return (double)GetValue(MinimumXProperty);
            }
            set
            {
                SetValue(MinimumXProperty, value);
            }
        }

        /// <summary>
        /// Raised when MinimumX property changes
        /// </summary>
        /// <param name="d"></param>
        /// <param name="e"></param>
        private static void OnMinimumXChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            SimpleChart chart = d as SimpleChart;
            // In Auto mode the bounds aren't read, so a redraw would change nothing.
            if (chart.RangeType == RangeType.Custom)
            {
                chart.DrawChart();
            }
        }

        /// <summary>
        /// Gets / sets value representing maximum value in X direction
        /// </summary>
        public double MaximumX
        {
            get
            {
                return (double)GetValue(MaximumXProperty);
            }
            set
            {
                SetValue(MaximumXProperty, value);
            }
        }

        /// <summary>
        /// Raised when MaximumX property changes
        /// </summary>
        /// <param name="d"></param>
        /// <param name="e"></param>
        private static void OnMaximumXChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            SimpleChart chart = d as SimpleChart;
            if (chart.RangeType == RangeType.Custom)
            {
                chart.DrawChart();
            }
        }

        /// <summary>
        /// Gets / sets value representing minimum value in Y direction
        /// </summary>
        public double MinimumY
        {
            get
            {
                return (double)GetValue(MinimumYProperty);
            }
            set
            {
                SetValue(MinimumYProperty, value);
            }
        }

        /// <summary>
        /// Raised when MinimumY property changes
        /// </summary>
        /// <param name="d"></param>
        /// <param name="e"></param>
        private static void OnMinimumYChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            SimpleChart chart = d as SimpleChart;
            if (chart.RangeType == RangeType.Custom)
            {
                chart.DrawChart();
            }
        }

        /// <summary>
        /// Gets / sets value representing maximum value in Y direction
        /// </summary>
        public double MaximumY
        {
            get
            {
                return (double)GetValue(MaximumYProperty);
            }
            set
            {
                SetValue(MaximumYProperty, value);
            }
        }

        /// <summary>
        /// Raised when MaximumY property changes
        /// </summary>
        /// <param name="d"></param>
        /// <param name="e"></param>
        private static void OnMaximumYChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            SimpleChart chart = d as SimpleChart;
            if (chart.RangeType == RangeType.Custom)
            {
                chart.DrawChart();
            }
        }

        /// <summary>
        /// Gets / sets type of value rang - automatic or custom
        /// </summary>
        public RangeType RangeType
        {
            get
            {
                return (RangeType)GetValue(RangeTypeProperty);
            }
            set
            {
                SetValue(RangeTypeProperty, value);
            }
        }

        /// <summary>
        /// Raised when RangeType property changes
        /// </summary>
        /// <param name="d"></param>
        /// <param name="e"></param>
        private static void OnRangeTypeChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            SimpleChart chart = d as SimpleChart;
            // Switching mode redraws because the mode decides between the items' own extremes and
            // MinimumY/MaximumY.
            chart.DrawChart();
        }

        /// <summary>
        /// Gets / sets graph's offset. Graph can also be indented towards axis labels with this property.
        /// </summary>
        public Thickness GraphOffset
        {
            get
            {
                return (Thickness)GetValue(GraphOffsetProperty);
            }
            set
            {
                SetValue(GraphOffsetProperty, value);
            }
        }

        /// <summary>
        /// Raised when GraphOffset property changes
        /// </summary>
        /// <param name="d"></param>
        /// <param name="e"></param>
        private static void OnGraphOffsetChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            SimpleChart chart = d as SimpleChart;
            chart.DrawChart();
        }

        /// <summary>
        /// Gets / sets stroke of graph
        /// </summary>
        public Brush GraphStroke
        {
            get
            {
                return (Brush)GetValue(GraphStrokeProperty);
            }
            set
            {
                SetValue(GraphStrokeProperty, value);
            }
        }

        /// <summary>
        /// Raised when GraphStroke changes
        /// </summary>
        /// <param name="d"></param>
        /// <param name="e"></param>
        private static void OnGraphStrokeChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            SimpleChart chart = d as SimpleChart;
            chart.DrawChart();
        }

        /// <summary>
        /// Gets / sets fill of graph
        /// </summary>
        public Brush GraphFill
        {
            get
            {
                return (Brush)GetValue(GraphFillProperty);
            }
            set
            {
                SetValue(GraphFillProperty, value);
            }
        }

        /// <summary>
        /// Raised when GraphFill changes
        /// </summary>
        /// <param name="d"></param>
        /// <param name="e"></param>
        private static void OnGraphFillChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            SimpleChart chart = d as SimpleChart;
            chart.DrawChart();
        }

        /// <summary>
        /// Gets / sets graph line thickness
        /// </summary>
        public double GraphThickness
        {
            get
            {
                return (double)GetValue(GraphThicknessProperty);
            }
            set
            {
                SetValue(GraphThicknessProperty, value);
            }
        }

        /// <summary>
        /// Raised when GraphThickness property changes
        /// </summary>
        /// <param name="d"></param>
        /// <param name="e"></param>
        private static void OnGraphThicknessChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            SimpleChart chart = d as SimpleChart;
            chart.DrawChart();
        }

        /// <summary>
        /// Gets / sets graph point radius. 
        /// This is de-scaled radius - as it was at the template level
        /// </summary>
        public double GraphPointRadius
        {
            get
            {
                return (double)GetValue(GraphPointRadiusProperty);
            }
            set
            {
                SetValue(GraphPointRadiusProperty, value);
            }
        }

        /// <summary>
        /// Raised when GraphPointRadius property changes
        /// </summary>
        /// <param name="d"></param>
        /// <param name="e"></param>
        private static void OnGraphPointRadiusChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            SimpleChart chart = d as SimpleChart;
            chart.DrawChart();
        }

        public bool IsUniform
        {
            get
            {
                return (bool)GetValue(IsUniformProperty);
            }
            set
            {
                SetValue(IsUniformProperty, value);
            }
        }

        private static void OnIsUniformChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
        }

        public bool ShowAxes
        {
            get
            {
                return (bool)GetValue(ShowAxesProperty);
            }
            set
            {
                SetValue(ShowAxesProperty, value);
            }
        }
        public int HorizontalTickmarks
        {
            get
            {
                return (int)GetValue(HorizontalTickmarksProperty);
            }
            set
            {
                SetValue(HorizontalTickmarksProperty, value);
            }
        }
        public int VerticalTickmarks
        {
            get
            {
                return (int)GetValue(VerticalTickmarksProperty);
            }
            set
            {
                SetValue(VerticalTickmarksProperty, value);
            }
        }
        public double LabelsFontSize
        {
            get
            {
                return (double)GetValue(LabelsFontSizeProperty);
            }
            set
            {
                SetValue(LabelsFontSizeProperty, value);
            }
        }

        private static void OnShowAxesChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
        }

        private static void OnHorizontalTickmarksChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
        }

        private static void OnVerticalTickmarksChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
        }

        private static void OnLabelsFontSizeChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
        }

        private static void OnAxesVisibilityResolvedChanged(DependencyObject target, DependencyPropertyChangedEventArgs e)
        {
        }

        protected Visibility AxesVisibilityResolved
        {
            get
            {
                return (Visibility)GetValue(AxesVisibilityResolvedProperty);
            }
            set
            {
                SetValue(AxesVisibilityResolvedProperty, value);
            }
        }

        public static readonly DependencyProperty ItemsProperty =
            DependencyProperty.Register("Items", typeof(DataItems), typeof(SimpleChart), new PropertyMetadata(null, OnItemsChanged));

        internal DataItems Items
        {
            get
            {
                return (DataItems)GetValue(ItemsProperty);
            }
            set
            {
                SetValue(ItemsProperty, value);
            }
        }

        private static void OnItemsChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
        }


        internal Panel ChartPane { get; set; }
        internal Panel XAxisPane
        {
            get
            {
                return _xAxisPane;
            }
            set
            {
                _xAxisPane = value;
            }
        }
        internal Panel YAxisPane
        {
            get
            {
                return _yAxisPane;
            }
            set
            {
                _yAxisPane = value;
            }
        }

        /// <summary>
        /// Keeps the last horizontal zoom factor passed to OnZoomChanged; 1 means no zoom has been
        /// reported.
        /// </summary>
        private double _layoutScale = 1;
        internal double ParentLayotScale
        {
            get
            {
                return _layoutScale;
            }
        }
        /// <summary>
        /// Returns the inverse of the horizontal factor of this control's own ScaleTransform, e.g.
        /// a transform of 0.5 gives 2. No transform, or a transform of any other type, counts as 1.
        /// </summary>
        internal double CurrentScale
        {
            get
            {
                ScaleTransform tr = LayoutTransform as ScaleTransform;
                if (tr == null)
                    return 1;

                return 1 / tr.ScaleX;
            }
        }



        internal PathGeometry Lines
        {
            get
            {
                return _lines;
            }
        }

        /// <summary>
        /// DrawGraph replaces this Path on each call, so SimpleChartPane reads it again each time
        /// it builds vertices.
        /// </summary>
        internal Path GraphPath { get; set; }

        /// <summary>
        /// By default a chart with no items keeps its current drawing; only the DataSource callback
        /// passes false to force clearing.
        /// </summary>
        internal void DrawChart(bool drawNonEmptyOnly = true)
        {
            if (Items.Count == 0 && drawNonEmptyOnly)
            {
                return;
            }
            if (ChartPane != null)
            {
                DrawGraph();
            }
        }

        /// <summary>
        /// X is the item index times the slot width, e.g. width 200 with 5 slots gives 50 per step,
        /// so item 2 sits at 100.
        /// </summary>
        private double GetXPos(int i, double horizontalIncrement)
        {
            return i * horizontalIncrement;
        }
        /// <summary>
        /// Y is (middle - value) / middle, where DrawGraph passes the value span as middle. For a
        /// range of 0..10, a value of 4 gives (10 - 4) / 10 = 0.6, so larger values get smaller Y,
        /// as on screen where Y grows downward.
        /// </summary>
        private double GetYPos(int i, double verticalIncrement, double middle)
        {
            return (middle - Items.GetItem(i).Value.Y) / middle;
        }

        /// <summary>
        /// The threshold is six units per item plus 70, and never below 80; it is compared with the
        /// smaller side. For example, 20 items give 190, so a 300 by 150 area counts as too small.
        /// </summary>
        private bool IsTooSmall(double width, double height)
        {
            double tooSmall = Math.Max(Math.Max(ExpectedItemsCount, Items.Count) * 6 + 70, 80);
            if ((Math.Min(width, height) < tooSmall))
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Only Auto range waits for ExpectedItemsCount items; a Custom range counts as complete
        /// whatever the item count.
        /// </summary>
        private bool IsComplete()
        {
            if (Items.Count < ExpectedItemsCount && RangeType == RangeType.Auto)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// With no graph yet, nothing needs refreshing; otherwise the last measured DesiredSize is
        /// compared with the new bounds.
        /// </summary>
        private bool MustRefresh(Size bounds)
        {
            bool mustRefresh = false;
            if (GraphPath != null)
            {
                mustRefresh = (DesiredSize.Width > bounds.Width || DesiredSize.Height > bounds.Height);
            }
            return mustRefresh;
        }

        private void DrawGraph()
        {
            if (ChartPane == null)
                return;

            // Children are cleared before the count check, so a chart with nothing to draw leaves
            // the pane blank rather than showing the previous graph.
            ChartPane.Children.Clear();

            // The slot count takes the larger of expected and actual items, so the spacing leaves
            // a slot for every expected item.
            int count = Math.Max(ExpectedItemsCount, Items.Count);
            if (count < 1)
            {
                return;
            }
            Size currentBounds = new Size(ChartPane.ActualWidth, ChartPane.ActualHeight);

            double horizontalIncrement = currentBounds.Width;

            // With a single slot the increment stays at the full width, since dividing by count -
            // 1 would divide by zero.
            if (count > 1)
            {
                horizontalIncrement = currentBounds.Width / (count - 1);
            }

            double verticalIncrement;
            double valueY1;
            double valueY2;

            if (RangeType == RangeType.Auto)
            {
                valueY1 = Items.MinValueY;
                valueY2 = Items.MaxValueY;
            }
            else
            {
                valueY1 = MinimumY;
                valueY2 = MaximumY;
            }

            // A zero or negative span, such as when all values are equal, falls back to half the
            // height.
            if ((valueY2 - valueY1) > 0)
            {
                verticalIncrement = currentBounds.Height / (valueY2 - valueY1);
            }
            else
            {
                verticalIncrement = currentBounds.Height / 2;
            }

            // Both increments are clamped to at least 1. For example, before layout ActualWidth is
            // 0, which would otherwise put every point at X = 0.
            if (horizontalIncrement < 1 || verticalIncrement <= 1)
            {
                horizontalIncrement = Math.Max(1, horizontalIncrement);
                verticalIncrement = Math.Max(1, verticalIncrement);
            }

            // The midpoint assigned here is overwritten by the next line, so GetYPos divides by
            // the full value span, not by half of it, or by 1 when the span is zero.
            double middle = valueY1 + (valueY2 - valueY1) / 2;
            middle = valueY2 - valueY1;
            // A zero span becomes 1 so GetYPos doesn't divide by zero; each point's Y is then 1
            // minus its value.
            if (middle == 0)
            {
                middle = 1;
            }
            // Brush and thickness are taken from the properties at draw time, which is why their
            // change callbacks redraw.
            GraphPath = new Path();
            GraphPath.Fill = GraphFill;
            GraphPath.Stroke = GraphStroke;
            GraphPath.StrokeThickness = GraphThickness;

            _lines = new PathGeometry();
            Polyline poly = new Polyline();
            bool isLineChart = (ChartType == ChartType.LineChart || ChartType == ChartType.PointLineChart);
            
            // Only LineChart and PointLineChart produce geometry; any other chart type gets an
            // empty group.
            if (Items.Count > 0 && isLineChart)
            {
                Point previousPoint = new Point(GetXPos(0, horizontalIncrement), GetYPos(0, verticalIncrement, middle));
                Point nextPoint = previousPoint;
                // A single item gives a zero-length line, so the geometry still has a figure whose
                // start point SimpleChartPane can mark.
                if (Items.Count == 1)
                {
                    _lines.AddGeometry(new LineGeometry(previousPoint, nextPoint));
                }
                // Each consecutive pair becomes its own LineGeometry. AddGeometry turns each into
                // a figure with one LineSegment, and SimpleChartPane relies on that shape.
                for (int i = 1; i < Items.Count; i++)
                {
                    {
                        nextPoint = new Point(GetXPos(i, horizontalIncrement), GetYPos(i, verticalIncrement,
 middle));

                        _lines.AddGeometry(new LineGeometry(previousPoint, nextPoint));
                        previousPoint = nextPoint;
                    }
                }
            }
            // Stretch.Fill maps the geometry's bounds onto the path's size, so the unit-free
            // coordinates above fill the pane.
            GraphPath.Stretch = Stretch.Fill;
            // Wrapping _lines in a GeometryGroup lets SimpleChartPane add and remove its vertex
            // circles as a sibling geometry.
            GeometryGroup group = new GeometryGroup();
            group.Children.Add(_lines);

            GraphPath.Data = group;

            ChartPane.Children.Add(GraphPath);
        }

        /// <summary>
        /// Axes show only when they are requested, the area is large enough for the item count, and
        /// the series is complete. Without a ChartPane the value is left unchanged. The size passed
        /// in is returned as is.
        /// </summary>
        private Size ShowHideAxes(Size arrangeBounds)
        {
            if (ChartPane != null)
            {
                if (ShowAxes == true && !IsTooSmall(arrangeBounds.Width, arrangeBounds.Height) && IsComplete())
                {
                    AxesVisibilityResolved = Visibility.Visible;
                }
                else
                {
                    AxesVisibilityResolved = Visibility.Collapsed;
                }
            }
            return arrangeBounds;
        }

        /// <summary>
        /// Draws only when no graph with data exists yet, so Loaded and zoom changes don't rebuild
        /// a graph that is already drawn.
        /// </summary>
        private void CreateEelements()
        {
            if (GraphPath == null || GraphPath.Data == null)
            {
                DrawGraph();
            }
        }

        void SimpleChart_Loaded(object sender, RoutedEventArgs e)
        {
            CreateEelements();
            // RenderSize is used here because OnRenderSizeChanged skipped the axes check before
            // the control was loaded.
            ShowHideAxes(RenderSize);
        }

        /// <summary>
        /// Applies the inverse of an outer zoom to this control and returns whether LayoutTransform
        /// was replaced. If no graph data exists even after CreateEelements, it returns false.
        /// </summary>
        public virtual bool OnZoomChanged(double scaleX, double scaleY)
        {
            _layoutScale = scaleX;

            CreateEelements();

            if (GraphPath != null && GraphPath.Data != null)
            {
                bool transformChanged = false;
                bool axesVisible = AxesVisibilityResolved == Visibility.Visible;

                ScaleTransform scaleTransform = LayoutTransform as ScaleTransform;
                // Derives the current scale the same way as CurrentScale.
                double curScale = scaleTransform != null ? (1 / scaleTransform.ScaleX) : 1;

                // Estimates the size at the new zoom by undoing the current inverse scale and
                // applying the new factor. For example, ActualWidth 100 with a current transform
                // of 0.5 (curScale 2) and scaleX 3 gives 100 / 2 * 3 = 150.
                double parentActualWidth = ActualWidth / curScale * scaleX;
                double parentActualHeight = ActualHeight / curScale * scaleY;

                // When the area is large enough, the inverse scale is applied only while the axes
                // are hidden or the control isn't loaded. When it is too small, zoom 1 resets to
                // identity, while visible axes with a shrinking transform get the new inverse
                // scale. Every other case leaves the transform alone.
                if (!IsTooSmall(parentActualWidth, parentActualHeight))
                {
                    if (!axesVisible || !IsLoaded)
                    {
                        LayoutTransform = new ScaleTransform(1 / scaleX, 1 / scaleY);
                        transformChanged = true;
                    }
                }
                else if (scaleX == 1 && scaleY == 1)
                {
                    LayoutTransform = new ScaleTransform(1, 1);
                    transformChanged = true;
                }
                else if (axesVisible && (curScale > 1))
                {
                    LayoutTransform = new ScaleTransform(1 / scaleX, 1 / scaleY);
                    transformChanged = true;
                }
                return transformChanged;
            }
            return false;
        }
    }
}
