using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Shapes;
using System.Windows.Threading;
using Valvabex.UI.Common;

namespace Valvabex.UI.Controls
{
    /// <summary>
    /// Interaction logic for DataPlate.
    /// </summary>
    public class DataPlate : Control
    {

        private UniformGrid _panel;
        private UniformGrid _rows;
        private UniformGrid _columns;
        private RenderTransformer _plateTransformer;
        private RenderTransformer _columnHeadersTransformer;
        private RenderTransformer _rowHeadersTransformer;
        private bool _isLoadingItems;
        private bool _isZoomInvalid;
        private bool _isPanActive;
        private bool _isPanAllowed;
        private bool _manipulationActivated;
        private bool _manipulationPan;
        private bool _manipulationZoom;
        private Point _mouse;
        private bool _isDoubleClick;
        private Button _buttonClicked;
        private DispatcherTimer _clickTimer;
        private bool _waitToComplete;
        private Point _lastTransformOrigin;

        public static readonly DependencyProperty ResultsProperty;
        public static readonly DependencyProperty SelectionProperty;
        public static readonly DependencyProperty ClickedWellProperty;
        public static readonly DependencyProperty WellTemplateProperty;
        public static readonly DependencyProperty HeaderTemplateProperty;
        public static readonly DependencyProperty RowsProperty;
        public static readonly DependencyProperty ColumnsProperty;
        public static readonly DependencyProperty DimensionsProperty;
        public static readonly DependencyProperty IsBusyProperty;
        public static readonly DependencyProperty MinFontSizeProperty;
        public static readonly DependencyProperty MaxFontSizeProperty;
        public static readonly DependencyProperty WellReadingsProperty;
        public static readonly DependencyProperty CurrentWellProperty;
        public static readonly DependencyProperty IsCurrentWellProperty;
        public static readonly DependencyProperty StringFormatProperty;
        public static readonly DependencyProperty MinZoomStringFormatProperty;
        public static readonly DependencyProperty MaxZoomStringFormatProperty;
        public static readonly DependencyProperty CanUserZoomProperty;
        public static readonly DependencyProperty CanUserPanProperty;
        public static readonly DependencyProperty DoubleTapIntervalProperty;
        public static readonly DependencyProperty IsDoubleTapZoomEnabledProperty;



        /// <summary>
        /// Initializes an instance of the <see cref="DataPlate"/> type.
        /// </summary>
        static DataPlate()
        {
            ResultsProperty = DependencyProperty.Register("Results", typeof(WellContentCollection), typeof(DataPlate), new PropertyMetadata(OnResultsChanged));
            SelectionProperty = DependencyProperty.Register("Selection", typeof(WellCoordinateCollection), typeof(DataPlate), new PropertyMetadata(OnSelectionChanged));
            ClickedWellProperty = DependencyProperty.Register("ClickedWell", typeof(WellCoordinate), typeof(DataPlate), new PropertyMetadata(OnClickedWellChanged));
            WellTemplateProperty = DependencyProperty.Register("WellTemplate", typeof(DataTemplate), typeof(DataPlate), new PropertyMetadata(OnWellTemplateChanged));
            HeaderTemplateProperty = DependencyProperty.Register("HeaderTemplate", typeof(DataTemplate), typeof(DataPlate), new PropertyMetadata(OnHeaderTemplateChanged));
            RowsProperty = DependencyProperty.Register("Rows", typeof(int), typeof(DataPlate), new PropertyMetadata(OnRowsChanged));
            ColumnsProperty = DependencyProperty.Register("Columns", typeof(int), typeof(DataPlate), new PropertyMetadata(OnColumnsChanged));
            DimensionsProperty = DependencyProperty.Register("Dimensions", typeof(RectangularDimensions), typeof(DataPlate), new PropertyMetadata(OnDimensionsChanged));
            IsBusyProperty = DependencyProperty.Register("IsBusy", typeof(bool), typeof(DataPlate), new PropertyMetadata(OnIsBusyChanged));
            MinFontSizeProperty = DependencyProperty.Register("MinFontSize", typeof(double), typeof(DataPlate), new PropertyMetadata(6.5, OnMinFontSizeChanged));
            MaxFontSizeProperty = DependencyProperty.Register("MaxFontSize", typeof(double), typeof(DataPlate), new PropertyMetadata(14d, OnMaxFontSizeChanged));
            WellReadingsProperty = DependencyProperty.Register("WellReadings", typeof(int), typeof(DataPlate), new PropertyMetadata(OnWellReadingsChanged));
            CurrentWellProperty = DependencyProperty.Register("CurrentWell", typeof(WellCoordinate), typeof(DataPlate), new FrameworkPropertyMetadata(OnCurrentWellChanged));
            IsCurrentWellProperty = DependencyProperty.RegisterAttached("IsCurrentWell", typeof(bool), typeof(DataPlate), new FrameworkPropertyMetadata());
            StringFormatProperty = DependencyProperty.Register("StringFormat", typeof(string), typeof(DataPlate), new PropertyMetadata(OnStringFormatChanged));
            MinZoomStringFormatProperty = DependencyProperty.Register("MinZoomStringFormat", typeof(string), typeof(DataPlate), new PropertyMetadata(OnMinZoomStringFormatChanged));
            MaxZoomStringFormatProperty = DependencyProperty.Register("MaxZoomStringFormat", typeof(string), typeof(DataPlate), new PropertyMetadata(OnMaxZoomStringFormatChanged));
            CanUserZoomProperty = DependencyProperty.Register("CanUserZoom", typeof(bool), typeof(DataPlate), new PropertyMetadata(OnCanUserZoomChanged));
            CanUserPanProperty = DependencyProperty.Register("CanUserPan", typeof(bool), typeof(DataPlate), new PropertyMetadata(OnCanUserPanChanged));
            DoubleTapIntervalProperty = DependencyProperty.Register("DoubleTapInterval", typeof(TimeSpan), typeof(DataPlate), new PropertyMetadata(TimeSpan.FromMilliseconds(250), OnDoubleTapIntervalChanged));
            IsDoubleTapZoomEnabledProperty = DependencyProperty.Register("IsDoubleTapZoomEnabled", typeof(bool), typeof(DataPlate), new PropertyMetadata());

            FrameworkElement.DefaultStyleKeyProperty.OverrideMetadata(typeof(DataPlate), new FrameworkPropertyMetadata(typeof(DataPlate)));
        }

        /// <summary>
        /// Time of the last successful pan operation.
        /// </summary>
        private DateTime _panStoppedTime = DateTime.Now;

        /// <summary>
        /// This vector represents the last scale operation made.
        /// </summary>
        private Vector _lastScale = new Vector(1, 1);

        /// <summary>
        /// Represents the last time the left mouse button was pressed.
        /// </summary>
        private DateTime _lbuttonDownTime = DateTime.Now;

        /// <summary>
        /// Initializes an instance of the <see cref="DataPlate"/> class.
        /// </summary>
        public DataPlate()
        {
            Loaded += new RoutedEventHandler(DataPlate_Loaded);
            LayoutUpdated += DataPlate_LayoutUpdated;
            // handledEventsToo is true, so clicks are received even after the well or header
            // buttons have handled them.
            AddHandler(ButtonBase.ClickEvent, new RoutedEventHandler(Button_Click), true);
            _clickTimer = new DispatcherTimer(DispatcherPriority.Background, Dispatcher.CurrentDispatcher);
            _clickTimer.Tick += new EventHandler(ClickTimer_Tick);
        }

        /// <summary>
        /// Occurs when the size of the control changes.
        /// </summary>
        /// <param name="sizeInfo">A <see cref="SizeChangedInfo"/> object containing information about the old and new size of the control.</param>
        protected override void OnRenderSizeChanged(SizeChangedInfo sizeInfo)
        {
            base.OnRenderSizeChanged(sizeInfo);

            // Update layout scale size when the plate is loaded.
            if (IsLoaded && _panel != null)
            {
                // Layout scale is recalculated only when loaded and the template has a panel,
                // because it reads panel sizes.
                UpdateLayoutScale();
            }
        }

        /// <summary>
        /// When overridden in a derived class, is invoked whenever application
        /// code or internal processes (such as a rebuilding layout pass) call <see cref="M:System.Windows.Controls.Control.ApplyTemplate"/>. In simplest terms,     this means the method is called just before a UI element displays in an application.
        /// For more information, see Remarks.
        /// </summary>
        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            // Get well panel control instance.
            _panel = GetTemplateChild("ResultsPanel") as UniformGrid;

            // Get row selector panel control instance.
            _rows = GetTemplateChild("RowsSelector") as UniformGrid;

            // Get column selector panel control instance.
            _columns = GetTemplateChild("ColumnsSelector") as UniformGrid;
            if (_columns != null)
            {
                _columnHeadersTransformer = new RenderTransformer(_columns);
                _columns.RenderTransformOrigin = new Point(0, .5);
            }
            if (_rows != null)
            {
                _rowHeadersTransformer = new RenderTransformer(_rows);
                _rows.RenderTransformOrigin = new Point(.5, 0);
            }
            if (_panel != null)
            {
                _plateTransformer = new RenderTransformer(_panel);
            }
            if (IsLoaded)
            {
                // A template applied after load builds the wells in the new panel and empties
                // their contents.
                InitializePlate(true); // Refresh plate when template re-applycation.
            }
        }

        /// <summary>
        /// Invoked when an unhandled <see cref="E:System.Windows.Input.Mouse.PreviewMouseWheel"/> attached event reaches an element in its route that is derived from this class. Implement this method to add class handling for this event.
        /// </summary>
        /// <param name="e">The <see cref="T:System.Windows.Input.MouseWheelEventArgs"/> that contains the event data.</param>
        protected override void OnPreviewMouseWheel(MouseWheelEventArgs e)
        {
            // Zooming needs Ctrl or a held middle button. A plain wheel passes through for
            // scrolling in parent controls.
            if ((Keyboard.Modifiers & ModifierKeys.Control) > 0 || e.MiddleButton == MouseButtonState.Pressed) // If CTRL key is pressed
            {
                if (CanUserZoom)
                {
                    // Get point where mouse wheel has been wheeled.
                    Point origin = e.GetPosition(_panel);
                    // The panel-local point is mapped through the render transform into the
                    // control's on-screen frame, which is what the transformer takes as an origin.
                    // Negative values are clamped to 0.
                    Point origin2 = _panel.RenderTransform.Transform(origin);

                    if (origin2.X < 0)
                        origin2.X = 0;

                    if (origin2.Y < 0)
                        origin2.Y = 0;

                    origin = origin2;

                    // Determinate zoom factor by mouse wheel direction.
                    double delta = 1.1;
                    int visibleWellsCount = VisibleWellsCount;

                    if (e.Delta > 0)
                    {
                        //  Use larger zoom factor because we need to see more wells in the same viewport.
                        if (visibleWellsCount > 60)
                            delta = 2;
                        else if (visibleWellsCount > 40)
                            delta = 1.5;
                    }

                    // Zoom-out uses the reciprocal of the same factor, so one notch out undoes one
                    // notch in at the same visible-well count.
                    double factor = e.Delta > 0 ? delta : 1.0 / delta;

                    // Perform zoom operation.
                    SetZoom(origin, factor, true);

                    // Mark event as handled.
                    e.Handled = true;
                }
            }

            base.OnPreviewMouseWheel(e);
        }

        /// <summary>
        /// Invoked when an unhandled <see cref="E:System.Windows.Input.Mouse.PreviewMouseLeftButtonDown"/> attached event reaches an element in its route that is derived from this class. Implement this method to add class handling for this event.
        /// </summary>
        /// <param name="e">The <see cref="T:System.Windows.Input.MouseButtonEventArgs"/> that contains the event data.</param>
        protected override void OnPreviewMouseLeftButtonDown(MouseButtonEventArgs e)
        {
            base.OnPreviewMouseLeftButtonDown(e);

            // Check if pan operation can be performed. Mouse position is out of column/row headers.
            Point mousePoint = this.GetPosition(e);
            // Pan starts only when the press is right of the row headers and below the column
            // headers. Pressing on headers must stay a click.
            _isPanAllowed = (_rows == null || mousePoint.X > _rows.ActualWidth)
                             && (_columns == null || mousePoint.Y > _columns.ActualHeight)
                             && CanUserPan;

            // Get mouse position on wells panel. 
            // This point will be used in MouseMove event to calculate translate (move) value.
            if (_isPanAllowed)
            {
                mousePoint = _panel.GetPosition(e);
                // The start point is stored in the transformed frame because OnPreviewMouseMove
                // measures deltas in that same frame.
                _mouse = _panel.RenderTransform.Transform(mousePoint);
            }

            // Save last pressed timestamp.
            _lbuttonDownTime = DateTime.Now;
        }

        /// <summary>
        /// Invoked when an unhandled <see cref="E:System.Windows.Input.Mouse.PreviewMouseLeftButtonUp"/> attached event reaches an element in its route that is derived from this class. Implement this method to add class handling for this event.
        /// </summary>
        /// <param name="e">The <see cref="T:System.Windows.Input.MouseButtonEventArgs"/> that contains the event data.</param>
        protected override void OnPreviewMouseLeftButtonUp(MouseButtonEventArgs e)
        {
            if (_isPanActive) // Pan operation has been performed.
            {
                // This time is checked in Button_Click so the release that ends a drag does not
                // also count as a well click within 500 ms.
                _panStoppedTime = DateTime.Now;
            }
            _isPanActive = false;

            base.OnPreviewMouseLeftButtonUp(e);
        }

        /// <summary>
        /// Invoked when an unhandled <see cref="E:System.Windows.Input.Mouse.PreviewMouseMove"/> attached event reaches an element in its route that is derived from this class.  Implement this method to add class handling for this event.
        /// </summary>
        /// <param name="e">The <see cref="T:System.Windows.Input.MouseEventArgs"/> that contains the event data.</param>
        protected override void OnPreviewMouseMove(MouseEventArgs e)
        {
            base.OnPreviewMouseMove(e);

            // Left mouse pressed and moving.
            if (e.LeftButton == MouseButtonState.Pressed &&                 // Left button is pressed.
                _isPanAllowed &&                                            // Pan allowed at this point.
                !IsPanDisabled)                                             // Pan not disabled.
            {
                // Calculate mouse translate on wells panel.
                Point mousePoint = Mouse.GetPosition(_panel);
                mousePoint = _panel.RenderTransform.Transform(mousePoint);

                var deltaX = mousePoint.X - _mouse.X;
                var deltaY = mousePoint.Y - _mouse.Y;

                // Mark this opration as succeeded only if some movement has been made.
                _isPanActive = _isPanActive || Math.Abs(deltaX) > 1 || Math.Abs(deltaY) > 1;

                // The anchor moves every event, so each Translate gets only the step since the
                // last move.
                _mouse = mousePoint;

                // Perform translate operation.
                if (_isPanActive)
                {
                    Translate(deltaX, deltaY, true);
                }
            }
        }

        /// <summary>
        /// Invoked when an unhandled <see cref="E:System.Windows.UIElement.ManipulationStarting"/> attached event reaches an element in its route that is derived from this class. Implement this method to add class handling for this event.
        /// </summary>
        /// <param name="e">The <see cref="T:System.Windows.Input.ManipulationStartingEventArgs"/> that contains the event data. This object includes the <see cref="P:System.Windows.Input.ManipulationStartingEventArgs.ManipulationContainer"/> which is the <see cref="T:System.Windows.UIElement"/> that provides multitouch manipulation logic and events, and the <see cref="P:System.Windows.Input.ManipulationStartingEventArgs.Mode"/>.</param>
        protected override void OnManipulationStarting(ManipulationStartingEventArgs e)
        {
            // Check if pan or zoom is enabled
            if (CanUserZoom || CanUserPan)
            {
                // The control is the container so manipulation positions are relative to it, the
                // same frame used for header hit tests.
                e.ManipulationContainer = this;
                if (CanUserZoom)
                {
                    // Enable scaling.
                    e.Mode = ManipulationModes.Scale;
                }
                if (CanUserPan)
                {
                    // Enable translation.
                    e.Mode |= ManipulationModes.Translate;
                }
            }

            base.OnManipulationStarting(e);
        }

        /// <summary>
        /// Invoked just before the <see cref="E:System.Windows.UIElement.ManipulationInertiaStarting"/> attached event reaches an element in its route that is derived from this class. Implement this method to add class handling for this event.
        /// </summary>
        /// <param name="e">The <see cref="T:System.Windows.Input.ManipulationInertiaStartingEventArgs"/> that contains the event data.</param>
        protected override void OnManipulationInertiaStarting(ManipulationInertiaStartingEventArgs e)
        {
            // increase the deceleration of the translation
            e.TranslationBehavior.DesiredDeceleration = 12 * 96.0 / (1000.0 * 1000.0);

            // increase the deceleration of the scale
            e.ExpansionBehavior.DesiredDeceleration = 12 * 96.0 / (1000.0 * 1000.0);

            base.OnManipulationInertiaStarting(e);
        }

        /// <summary>
        /// Invoked when an unhandled <see cref="E:System.Windows.UIElement.ManipulationDelta"/> attached event reaches an element in its route that is derived from this class. Implement this method to add class handling for this event.
        /// </summary>
        /// <param name="e">The <see cref="T:System.Windows.Input.ManipulationDeltaEventArgs"/> that contains the event data. The event data reports details about the manipulation position, velocity, angular expansion, and expansion expansion.</param>
        protected override void OnManipulationDelta(ManipulationDeltaEventArgs e)
        {
            if (CanUserZoom || CanUserPan)
            {
                // Mark manipulation as activated in order ot do not process an event when user only touch the screen.
                _manipulationActivated = true;

                // Determinate scale factor.
                double scaleFactor = Math.Max(e.DeltaManipulation.Scale.X, e.DeltaManipulation.Scale.Y);

                // Check if any translation activated.
                bool isTranslating = e.DeltaManipulation.Translation.Length > double.Epsilon && CanUserPan;

                if (Math.Abs(scaleFactor - 1) > 0.001 && CanUserZoom && !IsZoomDisabled) // Zoom action detected
                {
                    int visibleWellsCount = VisibleWellsCount;
                    // Below 10000 estimated elements the pinch is applied on every delta. At or
                    // above that, the zoom origin indicator is shown, and _waitToComplete can
                    // defer the scale to ManipulationCompleted.
                    bool isZoomingOut = VisibleElementsCount < 10000;

                    // Get relative scaling origin. 
                    Point origin = GetScaleOrigin(e.Manipulators, e.ManipulationOrigin, !isZoomingOut);
                    // The origin is kept so a deferred zoom in OnManipulationCompleted scales
                    // around the last pinch point.
                    _lastTransformOrigin = origin;
                    if (isZoomingOut)
                    {
                        // Perform scaling.
                        SetZoom(origin, scaleFactor, false);
                    }
                    else if (!_waitToComplete)
                    {
                        // Math.Abs never returns a negative value, so this branch is never taken
                        // and SetZoom always runs here.
                        if (Math.Abs(1 - scaleFactor) < 0)
                        {
                            // User is still zooming and the changing event will happen and will start update after the users finish zooming
                            _waitToComplete = true;
                        }
                        else
                        {
                            SetZoom(origin, scaleFactor, false);
                        }
                    }

                    e.Handled = true;
                }
                else if (isTranslating && !IsPanDisabled)
                {
                    Point lastTransformOrigin = _plateTransformer.Origin;

                    // Perform translate operation.
                    Translate(e.DeltaManipulation.Translation.X, e.DeltaManipulation.Translation.Y, false);

                    // Smooth inertia stop - Complete manipulation if there is no more content to translate.
                    if (e.IsInertial)
                    {
                        // A pan that hits the edge leaves the transformer origin unchanged even
                        // though a nonzero delta was requested. Ending inertia here stops it from
                        // continuing invisibly.
                        bool reachedEndOfPanX = Math.Abs(lastTransformOrigin.X - _plateTransformer.Origin.X) < double.Epsilon
                                                && Math.Abs(e.DeltaManipulation.Translation.X) > double.Epsilon;

                        bool reachedEndOfPanY = Math.Abs(lastTransformOrigin.Y - _plateTransformer.Origin.Y) < double.Epsilon
                                                && Math.Abs(e.DeltaManipulation.Translation.Y) > double.Epsilon;

                        if (reachedEndOfPanX || reachedEndOfPanY)
                        {
                            e.Complete();
                        }
                    }

                    e.Handled = true;
                }
            }

            base.OnManipulationDelta(e);
        }

        /// <summary>
        /// Invoked when an unhandled <see cref="E:System.Windows.UIElement.ManipulationCompleted"/> attached event reaches an element in its route that is derived from this class. Implement this method to add class handling for this event.
        /// </summary>
        /// <param name="e">The <see cref="T:System.Windows.Input.ManipulationCompletedEventArgs"/> that contains the event data. The event data reports details about the manipulation position, velocity, angular expansion, scale expansion, and whether or not inertia occurred.</param>
        protected override void OnManipulationCompleted(ManipulationCompletedEventArgs e)
        {
            base.OnManipulationCompleted(e);

            // release touch capture
            ReleaseAllTouchCaptures();
            RefreshUI();

            // A touch with no ManipulationDelta is treated as a tap. The matching button is
            // clicked by hand because the manipulation takes the touch that would otherwise click
            // it.
            if (!_manipulationActivated)
            {
                // figure out if the manipulation was fired on a button
                Button button = GetChildAt(e.ManipulationOrigin) as Button;

                if (button != null)
                {
                    //No touches are captured or captured within means that the touch is not down.
                    Dispatcher.BeginInvoke(new Action(() =>
                            {
                                if (!AreAnyTouchesCaptured && !AreAnyTouchesCapturedWithin)
                                {
                                    // fire button click
                                    button.RaiseEvent(new RoutedEventArgs(ButtonBase.ClickEvent));
                                }
                            }));
                }
            }
            else
            {
                if (_waitToComplete)
                {
                    // Perform scaling.
                    _waitToComplete = false;
                    Point origin = GetScaleOrigin(e.Manipulators, e.ManipulationOrigin, false);
                    // The stored pinch origin replaces the computed one. The GetScaleOrigin call
                    // above still matters because it updates the zoom indicator rectangle.
                    origin = _lastTransformOrigin;
                    // A deferred zoom applies the total manipulation scale at once, not the sum of
                    // deltas.
                    SetZoom(origin, e.TotalManipulation.Scale.X, false);
                }

                // Update layout scale values.
                UpdateLayoutScale();

                _manipulationActivated = false;
            }

            if (GetTemplateChild("zoomRectangle") is Rectangle zoomRect)
            {
                zoomRect.Visibility = Visibility.Collapsed;
            }
        }

        /// <summary>
        /// Invoked when an unhandled <see cref="E:System.Windows.UIElement.ManipulationStarted"/> attached event reaches an element in its route that is derived from this class. Implement this method to add class handling for this event.
        /// </summary>
        /// <param name="e">The <see cref="T:System.Windows.Input.ManipulationStartedEventArgs"/> that contains the event data. This object includes the <see cref="P:System.Windows.Input.ManipulationStartedEventArgs.ManipulationContainer"/> which is the <see cref="T:System.Windows.UIElement"/> that provides multitouch manipulation logic and events, and the <see cref="P:System.Windows.Input.ManipulationStartedEventArgs.Mode"/>.</param>
        protected override void OnManipulationStarted(ManipulationStartedEventArgs e)
        {
            base.OnManipulationStarted(e);
            // These flags record the finger count at start: one finger pans, two fingers zoom.
            _manipulationPan = e.Manipulators.Count() == 1 && CanUserPan;
            _manipulationZoom = e.Manipulators.Count() == 2 && CanUserZoom;
        }

        /// <summary>
        /// Invoked before the <see cref="E:System.Windows.UIElement.TouchDown"/> event occurs.
        /// </summary>
        /// <param name="e">The event data for the event.</param>
        protected override void OnTouchDown(TouchEventArgs e)
        {
            // Save last pressed timestamp.
            _lbuttonDownTime = DateTime.Now;

            if (!e.Handled)
                base.OnTouchDown(e);
        }

        #region Event Handling

        #region Results

        private static void OnResultsChanged(DependencyObject target, DependencyPropertyChangedEventArgs e)
        {
            (target as DataPlate).OnResultsChanged((WellContentCollection)e.OldValue, (WellContentCollection)e.NewValue);
        }

        public WellContentCollection Results
        {
            get { return (WellContentCollection)GetValue(ResultsProperty); }
            set { SetValue(ResultsProperty, value); }
        }

        #endregion

        #region Selection

        private static void OnSelectionChanged(DependencyObject target, DependencyPropertyChangedEventArgs e)
        {
            (target as DataPlate).OnSelectionChanged(e.OldValue as WellCoordinateCollection, e.NewValue as WellCoordinateCollection);
        }

        protected virtual void OnSelectionChanged(WellCoordinateCollection oldValue, WellCoordinateCollection newValue)
        {
            if (oldValue != null)
                oldValue.CollectionChanged -= SelectionCollectionChanged;
            if (newValue != null)
                newValue.CollectionChanged += SelectionCollectionChanged;

            UpdateSelection();
        }

        public WellCoordinateCollection Selection
        {
            get { return (WellCoordinateCollection)GetValue(SelectionProperty); }
            set { SetValue(SelectionProperty, value); }
        }

        #endregion

        #region ClickedWell

        private static void OnClickedWellChanged(DependencyObject target, DependencyPropertyChangedEventArgs e)
        {
        }

        public WellCoordinate ClickedWell
        {
            get { return (WellCoordinate)GetValue(ClickedWellProperty); }
            set { SetValue(ClickedWellProperty, value); }
        }

        #endregion

        #region WellTemplate

        private static void OnWellTemplateChanged(DependencyObject target, DependencyPropertyChangedEventArgs e)
        {
            (target as DataPlate).UpdateWellTemplates();
        }

        private void UpdateWellTemplates()
        {
            //Update Wells Template
            if (_panel != null)
            {
                foreach (DataWell dataWell in _panel.Children)
                {
                    dataWell.ContentTemplate = WellTemplate;
                }
            }
        }

        public DataTemplate WellTemplate
        {
            get { return (DataTemplate)GetValue(WellTemplateProperty); }
            set { SetValue(WellTemplateProperty, value); }
        }

        #endregion

        #region HeaderTemplate

        private static void OnHeaderTemplateChanged(DependencyObject target, DependencyPropertyChangedEventArgs e)
        {
        }

        public DataTemplate HeaderTemplate
        {
            get { return (DataTemplate)GetValue(HeaderTemplateProperty); }
            set { SetValue(HeaderTemplateProperty, value); }
        }

        #endregion

        #region Rows

        private static void OnRowsChanged(DependencyObject target, DependencyPropertyChangedEventArgs e)
        {
            (target as DataPlate).OnDimensionsChanged();
        }

        public int Rows
        {
            get { return (int)GetValue(RowsProperty); }
            set { SetValue(RowsProperty, value); }
        }

        #endregion

        #region Columns

        private static void OnColumnsChanged(DependencyObject target, DependencyPropertyChangedEventArgs e)
        {
            (target as DataPlate).OnDimensionsChanged();
        }

        /// <summary>
        /// Get or set the number of columns.
        /// </summary>
        public int Columns
        {
            get { return (int)GetValue(ColumnsProperty); }
            set { SetValue(ColumnsProperty, value); }
        }

        #endregion

        #region Dimensions

        private static void OnDimensionsChanged(DependencyObject target, DependencyPropertyChangedEventArgs e)
        {
            (target as DataPlate).Rows =  (target as DataPlate).Dimensions.RowsCount;
            (target as DataPlate).Columns =  (target as DataPlate).Dimensions.ColumnsCount;
        }

        public RectangularDimensions Dimensions
        {
            get { return (RectangularDimensions)GetValue(DimensionsProperty); }
            set { SetValue(DimensionsProperty, value); }
        }

        #endregion

        #region IsBusy

        private static void OnIsBusyChanged(DependencyObject target, DependencyPropertyChangedEventArgs e)
        {
            (target as DataPlate).RefreshUI();
        }

        public bool IsBusy
        {
            get { return (bool)GetValue(IsBusyProperty); }
            set { SetValue(IsBusyProperty, value); }
        }

        #endregion

        #region MinFontSize

        private static void OnMinFontSizeChanged(DependencyObject target, DependencyPropertyChangedEventArgs e)
        {
        }

        /// <summary>
        /// Gets or sets the minimal font size.
        /// </summary>
        public double MinFontSize
        {
            get { return (double)GetValue(MinFontSizeProperty); }
            set { SetValue(MinFontSizeProperty, value); }
        }

        #endregion

        #region MaxFontSize

        private static void OnMaxFontSizeChanged(DependencyObject target, DependencyPropertyChangedEventArgs e)
        {
        }

        /// <summary>
        /// Gets or sets the maximum font size.
        /// </summary>
        public double MaxFontSize
        {
            get { return (double)GetValue(MaxFontSizeProperty); }
            set { SetValue(MaxFontSizeProperty, value); }
        }

        #endregion

        #region WellReadings

        private static void OnWellReadingsChanged(DependencyObject target, DependencyPropertyChangedEventArgs e)
        {
        }

        /// <summary>
        /// Gets or sets the number of readings count for a single well.
        /// </summary>
        public int WellReadings
        {
            get { return (int)GetValue(WellReadingsProperty); }
            set { SetValue(WellReadingsProperty, value); }
        }

        #endregion

        #region CurrentWell

        private static void OnCurrentWellChanged(DependencyObject target, DependencyPropertyChangedEventArgs e)
        {
            DataPlate o = target as DataPlate;
            WellCoordinate oldVal = e.OldValue as WellCoordinate;
            WellCoordinate newVal = e.NewValue as WellCoordinate;
            o.OnCurrentWellChanged(oldVal, newVal);
        }

        private void OnCurrentWellChanged(WellCoordinate old, WellCoordinate cur)
        {
            if (old != null && GetDataWell(old) is DataWell oldWell)
                SetIsCurrentWell(oldWell, false);
            if (cur != null && GetDataWell(cur) is DataWell curWell)
                SetIsCurrentWell(curWell, true);
        }

        public WellCoordinate CurrentWell
        {
            get { return (WellCoordinate)GetValue(CurrentWellProperty); }
            set { SetValue(CurrentWellProperty, value); }
        }

        #endregion

        #region IsCurrentWell

        public static bool GetIsCurrentWell(DependencyObject element)
        {
            return (bool)element.GetValue(IsCurrentWellProperty);
        }

        public static void SetIsCurrentWell(DependencyObject element, bool value)
        {
            element.SetValue(IsCurrentWellProperty, value);
        }

        #endregion

        #region StringFormat

        private static void OnStringFormatChanged(DependencyObject target, DependencyPropertyChangedEventArgs e)
        {
        }

        /// <summary>
        /// Gets or sets the string format to use for wells.
        /// </summary>
        public string StringFormat
        {
            get { return (string)GetValue(StringFormatProperty); }
            set { SetValue(StringFormatProperty, value); }
        }

        #endregion

        #region MinZoomStringFormat

        private static void OnMinZoomStringFormatChanged(DependencyObject target, DependencyPropertyChangedEventArgs e)
        {
        }

        /// <summary>
        /// Gets or sets the String Format to use for wells when zoom out.
        /// </summary>
        public string MinZoomStringFormat
        {
            get { return (string)GetValue(MinZoomStringFormatProperty); }
            set { SetValue(MinZoomStringFormatProperty, value); }
        }

        #endregion

        #region MaxZoomStringFormat

        private static void OnMaxZoomStringFormatChanged(DependencyObject target, DependencyPropertyChangedEventArgs e)
        {
        }

        /// <summary>
        /// Gets or sets the String Format to use for wells when zoom in.
        /// </summary>
        public string MaxZoomStringFormat
        {
            get { return (string)GetValue(MaxZoomStringFormatProperty); }
            set { SetValue(MaxZoomStringFormatProperty, value); }
        }

        #endregion

        #region VisibleWellsCount

        /// <summary>
        /// Gets the number of visible wells on View Port.
        /// </summary>
        protected int VisibleWellsCount
        {
            get
            {
                // Visible rows and columns are each rounded up, so a part-visible well counts. For
                // example, 8 rows and 12 columns at scale 1.5 give ceil(5.33) × ceil(8) = 6 × 8 =
                // 48. This needs _plateTransformer, which exists only once the template has a
                // ResultsPanel.
                return (int)(Math.Ceiling((double)Rows / _plateTransformer.ScaleY) * Math.Ceiling((double)Columns / _plateTransformer.ScaleX));
            }
        }

        #endregion

        #region VisibleElementsCount

        /// <summary>
        /// Gets the number of visible dom elements on View Port.
        /// </summary>
        protected int VisibleElementsCount
        {
            get
            {
                // This estimates the element count as visible wells times readings per well. With
                // WellReadings at 0 it is always 0.
                return VisibleWellsCount * WellReadings;
            }
        }

        #endregion

        #region IsZoomed

        /// <summary>
        /// Gets value indicating if zoom mode is enabled.
        /// </summary>
        protected bool IsZoomed
        {
            get
            {
                // Zoomed means the visible-well estimate differs from the full plate count.
                // Because of ceiling rounding, a slight zoom can still read as not zoomed.
                return VisibleWellsCount != Rows * Columns;
            }
        }

        #endregion

        #region CanUserZoom

        private static void OnCanUserZoomChanged(DependencyObject target, DependencyPropertyChangedEventArgs e)
        {
            if (!(target is DataPlate o))
            {
                return;
            }
            if (!o.CanUserZoom)
            {
                // Turning zoom off also restores the unzoomed view. This needs the template
                // transformers to exist.
                o.ResetZoom();
            }
        }

        public bool CanUserZoom
        {
            get { return (bool)GetValue(CanUserZoomProperty); }
            set { SetValue(CanUserZoomProperty, value); }
        }

        #endregion

        #region CanUserPan

        private static void OnCanUserPanChanged(DependencyObject target, DependencyPropertyChangedEventArgs e)
        {
        }

        public bool CanUserPan
        {
            get { return (bool)GetValue(CanUserPanProperty); }
            set { SetValue(CanUserPanProperty, value); }
        }

        #endregion

        #region ManipulationOrigin

        /// <summary>
        /// Reports the origin of the most recent manipulation event.   
        /// </summary>
        protected Point? ManipulationOrigin { get; set; }

        #endregion

        #region MousePosition

        /// <summary>
        /// Gets the well position under current mouse position.
        /// </summary>
        protected WellCoordinate MousePosition
        {
            get
            {
                // A stored manipulation origin takes priority over the live mouse position.
                Point mousePoint = ManipulationOrigin.HasValue ? ManipulationOrigin.Value : Mouse.GetPosition(this);
                Point panelPoint = TransformToDescendant(_panel).Transform(mousePoint);

                if (IsZoomed)
                {
                    // Validate headers position.
                    if (mousePoint.X < _rows.ActualWidth)
                        panelPoint.X = -1;
                    if (mousePoint.Y < _columns.ActualHeight)
                        panelPoint.Y = -1;
                }

                // Determinate row and column values.
                int column = panelPoint.X >= 0 ? (int)(panelPoint.X / (_panel.ActualWidth / Columns)) : -1;
                int row = panelPoint.Y >= 0 ? (int)(panelPoint.Y / (_panel.ActualHeight / Rows)) : -1;
                return new WellCoordinate(row, column);
            }
        }

        #endregion

        #region DoubleTapInterval

        private static void OnDoubleTapIntervalChanged(DependencyObject target, DependencyPropertyChangedEventArgs e)
        {
        }

        public TimeSpan DoubleTapInterval
        {
            get { return (TimeSpan)GetValue(DoubleTapIntervalProperty); }
            set { SetValue(DoubleTapIntervalProperty, value); }
        }

        #endregion

        #region IsDoubleTapZoomEnabled

        public bool IsDoubleTapZoomEnabled
        {
            get { return (bool)GetValue(IsDoubleTapZoomEnabledProperty); }
            set { SetValue(IsDoubleTapZoomEnabledProperty, value); }
        }

        #endregion

        #region IsZoomDisabled

        /// <summary>
        /// Gets or sets value indicating if zoom temporarily disabled.
        /// </summary>
        protected bool IsZoomDisabled { get; set; }

        #endregion

        #region IsPanDisabled

        /// <summary>
        /// Gets or sets value indicating if pan temporarily disabled.
        /// </summary>
        protected bool IsPanDisabled { get; set; }

        #endregion

        /// <summary>
        /// Performs reset zoom operation. Restore original plate image.
        /// </summary>
        protected void ResetZoom()
        {
            _plateTransformer.Reset();
            _columnHeadersTransformer.Reset();
            _rowHeadersTransformer.Reset();

            // Update layout of all wells.
            UpdateLayoutScale(false);
        }

        /// <summary>
        /// Performs a scale transformation to the visible parts of the control area. 
        /// </summary>
        /// <param name="origin">The origin of the scale transformation.</param>
        /// <param name="scale">The values to scale.</param>
        /// <param name="updateLayout">True if Update Layout should be called, false otherwise.</param>
        protected bool SetZoom(Point origin, double scale, bool updateLayout)
        {
            // Do not allow zoom in beyond a single well filling the panel.
            if (Rows > 0 && Columns > 0 && scale > 1)
            {
                // Determinate wells panel size.
                double wellWidth = _panel.RenderSize.Width / Columns;
                double wellHeight = _panel.RenderSize.Height / Rows;

                // Factor new scale factor.
                double newScale = _plateTransformer.ScaleX * scale;

                // Get wells width and height after scaling.
                double newWidth = wellWidth * newScale;
                double newHeight = wellHeight * newScale;

                // Determinate content size based on render transform value and check if zoom in operation is valid.
                if (newWidth > _panel.RenderSize.Width || newHeight > _panel.RenderSize.Height)
                    scale = 1;
            }

            // Perform scaling on wells panel.
            var result = _plateTransformer.ZoomTo(origin, scale, scale);

            // Perform scaling on headers.
            _columnHeadersTransformer.ZoomTo(new Point(origin.X, 0), scale, 1);
            // Headers scale only along their own axis, so column labels stay one row tall and row
            // labels one column wide.
            _rowHeadersTransformer.ZoomTo(new Point(0, origin.Y), 1, scale);

            // Update layout of the visible wells.
            if (updateLayout)
                UpdateLayoutScale();

            return result;
        }

        /// <summary>
        /// Performs a Translate transformation to the visible parts of the control area. 
        /// </summary>
        /// <param name="deltaX">The horizontal value of the translate transformation.</param>
        /// <param name="deltaY">The vertical value of the translate transformation.</param>
        /// <param name="updateLayout">True if Update Layout should be called, false otherwise.</param>
        protected void Translate(double deltaX, double deltaY, bool updateLayout)
        {
            // Perform translate operation.
            _plateTransformer.Pan(deltaX, deltaY);
            // Headers pan along their own axis only, so they stay pinned to the edges while
            // following the wells.
            _columnHeadersTransformer.Pan(deltaX, 0);
            _rowHeadersTransformer.Pan(0, deltaY);

            // Update layout.
            if (updateLayout)
                UpdateLayoutScale();
        }

        /// <summary>
        /// Invoked when the value of the <see cref="P:Valvabex.UI.Controls.DataPlate.Results"/> property changes. 
        /// </summary>
        /// <param name="oldValue">The old value of the <see cref="P:Valvabex.UI.Controls.DataPlate.Results"/> property.</param>
        /// <param name="newValue">The new value of the <see cref="P:Valvabex.UI.Controls.DataPlate.Results"/> property.</param>
        protected virtual void OnResultsChanged(WellContentCollection oldValue, WellContentCollection newValue)
        {
            // This flag stops LayoutUpdated from clearing IsBusy while the results are being
            // swapped.
            _isLoadingItems = true;
            if (oldValue != null)
            {
                oldValue.CollectionChanged -= ResultsCollectionChanged;
            }
            if (newValue != null)
            {
                newValue.CollectionChanged += ResultsCollectionChanged;
            }
            // Clearing Results empties every well. When a collection is replaced, Update rewrites
            // every well anyway.
            if (oldValue != null && newValue == null)
            {
                InitializePlate(true);
            }

            Update();
            _isLoadingItems = false;
        }

        /// <summary>
        /// Invoked when the left mouse button was clicked over any well button.
        /// </summary>
        /// <param name="button">The well button control.</param>
        /// <param name="e">The mouse event data.</param>
        protected virtual void OnWellButtonClicked(Button button, RoutedEventArgs e)
        {
            int index = _panel.Children.IndexOf(button);
            // Children were added row by row, so index 27 on a 12-column plate is row 2, column 3.
            int rowIndex = index / Columns;
            int colIndex = index % Columns;
            WellCoordinate clickedWell = new WellCoordinate(rowIndex, colIndex);

            ClickedWell = clickedWell;
        }

        /// <summary>
        /// Invoked when the left mouse button was clicked over any header button.
        /// </summary>
        /// <param name="button">The header button control.</param>
        /// <param name="e">The mouse event data.</param>
        protected virtual void OnHeaderButtonClicked(Button button, RoutedEventArgs e)
        {
            ResetZoom();
        }

        /// <summary>
        /// Invoked when <see cref="P:Valvabex.UI.Controls.DataPlate.Dimensions"/> property value has been changed.
        /// </summary>
        protected virtual void OnDimensionsChanged()
        {
            if(IsLoaded)
                InitializePlate(true);
        }

        /// <summary>
        /// Perform zoom in operation on User double tap.
        /// </summary>
        /// <param name="point"> Point where double tap was made.</param> 
        protected virtual void OnDoubleTapDetected(Point point)
        {
            // The tap point goes into the transformer's frame and then snaps to the tapped well's
            // top-left corner, so zooming in keeps that well near the origin.
            Point localPoint = _panel.RenderTransform.Transform(point);

            // Determinate well dimensions.
            double itemWidth = _panel.RenderSize.Width / Columns;
            double itemHeight = _panel.RenderSize.Height / Rows;

            // Get mouse position well area.
            int col = (int)(localPoint.X / itemWidth);
            int row = (int)(localPoint.Y / itemHeight);

            // Get relative zoom origin place.
            localPoint.X = col * itemWidth;
            localPoint.Y = row * itemHeight;

            // Any scale past 1.1 is treated as zoomed, so a double tap toggles between reset and
            // 2× zoom.
            if (_plateTransformer.ScaleX > 1.1 || _plateTransformer.ScaleY > 1.1)
            {
                // Perform zoom out.
                ResetZoom();
            }
            else
            {
                // Perform zoom in.
                SetZoom(localPoint, 2, true);
            }
        }
        #endregion

        /// <summary>
        /// Create well elements for plate map.
        /// </summary>
        private void InitializePlate(bool clear = false)
        {
            if (_panel == null)
            {
                return;
            }

            // Reset Panel.
            int totalWells = Rows * Columns;
            // Wells are rebuilt only when the count differs. With the same count and clear set,
            // only contents are emptied, so wells and selection visuals survive a reload.
            if (_panel.Children.Count != totalWells)
            {
                // The font is calculated before the panel is cleared, from the current zoom or 1
                // when there is no transformer yet.
                CalcWellFontSize(_plateTransformer != null ? _plateTransformer.ScaleX : 1);
                _panel.Children.Clear();
                for (int i = 0; i < Rows; i++)
                {
                    for (int j = 0; j < Columns; j++)
                    {
                        DataWell well = new DataWell();
                        well.ContentTemplate = WellTemplate;
                        _panel.Children.Add(well);
                    }
                }

                // Create row letter headers.
                if (_rows != null)
                {
                    _rows.Children.Clear();
                    for (int i = 0; i < Rows; i++)
                    {
                        HeaderButton button = new HeaderButton();
                        // Row headers are letters from 'A' (65). After 26 rows the characters go
                        // past 'Z'.
                        button.Content = ((char)(65 + i)).ToString();
                        button.ContentTemplate = HeaderTemplate;
                        _rows.Children.Add(button);
                    }
                }

                // Create column number headers.
                if (_columns != null)
                {
                    _columns.Children.Clear();
                    for (int j = 0; j < Columns; j++)
                    {
                        HeaderButton button = new HeaderButton();
                        button.Content = (j + 1).ToString();
                        button.ContentTemplate = HeaderTemplate;
                        _columns.Children.Add(button);
                    }
                }
            }
            else if (clear)
            {
                foreach (var pw in _panel.Children)
                {
                    (pw as DataWell).Content = null;
                }
            }
        }

        /// <summary>
        /// Update well contents from well results data, if any - sets IsBusy while updating.
        /// </summary>
        private void Update()
        {
            WellContentCollection wells = Results;

            // Busy is set only when there is something to display. DataPlate_LayoutUpdated clears
            // it after the next layout.
            bool isBusy = IsLoaded && _panel != null && wells != null;
            IsBusy = isBusy;
            if (isBusy)
            {
                RefreshUI();

                // perform plotting according to wells position
                int childIndex = 0;
                for (int row = 0; row < Rows; row++)
                {
                    // Result keys have the form "A:1", a row letter, a colon and a column starting
                    // at 1. The same form is used in UpdateSelection.
                    string wellPosition = ((char)(65 + row)).ToString() + ":";
                    for (int col = 0; col < Columns; col++)
                    {
                        string wellKey = wellPosition + (col + 1).ToString();

                        // This assumes the panel holds Rows*Columns wells in row order, as
                        // InitializePlate builds them.
                        DataWell wellItem = _panel.Children[childIndex] as DataWell;
                        if (wells.Contains(wellKey))
                        {
                            wellItem.Content = wells[wellKey].Content;
                        }
                        else
                        {
                            wellItem.Content = null;
                        }
                        wellItem.ContentTemplate = WellTemplate;
                        ++childIndex;
                    }
                }
            }
        }

        /// <summary>
        /// Updates well's LayoutScale transformation and makes the updated wells visible.
        /// </summary>
        /// <param name="updateVisibleonly">If set to true only the wells within the visible area are updated;
        /// otherwise all wells are updated.
        /// </param>
        private void UpdateLayoutScale(bool updateVisibleonly = true)
        {
            // Layout must be current before visible rows and columns are read from ActualWidth and
            // ActualHeight and the transforms. Otherwise the visible range is worked out from
            // stale sizes.
            UpdateLayout();

            if (_plateTransformer == null)
                return;

            int rowStart = 0, colStart = 0;
            int rowEnd = Rows - 1, colEnd = Columns - 1;

            if (updateVisibleonly && _columns != null && _rows != null)
            {
                // Determinate visible wells bottom edge position.
                GetRowColFromPoint(new Point(ActualWidth - 1, ActualHeight - 1), out rowEnd, out colEnd);
                // Determinate visible wells top edge position.
                GetRowColFromPoint(new Point(_rows.ActualWidth, _columns.ActualHeight), out rowStart, out colStart);
            }

            // Validate wells count range.
            rowEnd = Math.Min(rowEnd, Rows - 1);
            colEnd = Math.Min(colEnd, Columns - 1);
            // This is the number of wells in the visible rectangle, used only to judge the
            // stability of the zoom. For example, rows 0-3 and columns 0-5 give 24 wells.
            int pastWellsCount = (rowEnd - rowStart + 1) * (colEnd - colStart + 1);

            // Get DataPlate scale value.
            Vector scale = new Vector(_plateTransformer.ScaleX, _plateTransformer.ScaleY);
            // This vector represents change to scaling factor from the last operation
            Vector scaleChange = new Vector(scale.X / _lastScale.X, scale.Y / _lastScale.Y);
            // Scale is (1,1) when unzoomed, so its squared length is exactly 2; any other value
            // means the plate is zoomed in or out. For example, a scale of (2,2) gives 8.
            bool hasZoomed = scale.LengthSquared != 2;

            if (hasZoomed && updateVisibleonly)
            {
                // This boolean (zoomingIn) indicates if the most recent zoom operation was a zoom in or not
                bool zoomingIn = _lastScale.Length < scale.Length;

                // Ratio indicates the scale ratio
                double ratio = Math.Max(_lastScale.Length, scale.Length) / Math.Min(_lastScale.Length, scale.Length);

                // A zoom counts as unstable when it zooms in to fewer than 4 visible wells, or
                // when more than 96 wells stay visible, as long as the scale ratio is under 1.5.
                // In that case the previous scale is kept so small steps do not restyle every
                // well.
                bool unstable = (zoomingIn && pastWellsCount < 4 || pastWellsCount > 24 * 4) && ratio < 1.5;
                // A relative change between 1 and 2.5 reuses the last scale. The well transforms
                // and font then update only on larger steps or on a zoom out, which keeps rapid
                // wheel or pinch input from re-laying out the wells each time.
                if (scaleChange.Length < 2.5 && scaleChange.Length > 1 || unstable)
                    scale = _lastScale; // no changes - for example when zooming too fast
                else
                    _lastScale = scale;     // save the last scale
            }
            else
                _lastScale = scale;     // save zoom scaling vector				    

            // Wells get the inverse of the plate scale as their LayoutTransform, so their content
            // counters the panel's render zoom. At plate scale 2, wells get 0.5 and are laid out
            // at twice the size, so the text is re-rendered sharply instead of stretched.
            double wellScaleX = 1 / scale.X;
            double wellScaleY = 1 / scale.Y;

            CalcWellFontSize(scale.X);

            // Update well item status and transformation.
            for (int i = 0; i < Rows; i++)
            {
                int index = i * Columns;

                for (int j = 0; j < Columns; j++)
                {
                    int lineIndex = index + j;
                    DataWell well = _panel.Children[lineIndex] as DataWell;

                    // Wells outside the visible rectangle keep their old transform and visibility.
                    // A full refresh needs updateVisibleonly set to false, as ResetZoom uses.
                    if (i < rowStart || i > rowEnd || j < colStart || j > colEnd || well == null)
                    {
                        continue;
                    }

                    // Make it visible
                    well.Visibility = Visibility.Visible;

                    // Update wells size scaling.
                    ScaleTransform transform = new ScaleTransform(wellScaleX, wellScaleY);
                    ScaleTransform old = well.LayoutTransform as ScaleTransform;
                    // The transform is reassigned only when a factor differs, because setting
                    // LayoutTransform invalidates the well's measure even when the values are
                    // equal.
                    if (old == null || old.ScaleX != wellScaleX || old.ScaleY != wellScaleY)
                    {
                        well.LayoutTransform = transform;
                    }
                }
            }

            if (_rows != null)
            {
                foreach (FrameworkElement element in _rows.Children)
                {
                    ScaleTransform transform = new ScaleTransform(1, wellScaleY);
                    element.LayoutTransform = transform;
                }
            }

            if (_columns != null)
            {
                foreach (FrameworkElement element in _columns.Children)
                {
                    ScaleTransform transform = new ScaleTransform(wellScaleX, 1);
                    element.LayoutTransform = transform;
                }
            }
        }

        /// <summary>
        /// Update results content at well panel.
        /// </summary>
        /// <param name="startIndex">Collection update starting index.</param>
        /// <param name="modifiedItems">New collection items.</param>
        private void AddNewResults(int startIndex, IList modifiedItems)
        {
            // Before the wells are built, the results are written by Update when the plate loads.
            if (_panel == null || _panel.Children.Count != Rows * Columns)
                return;

            for (int i = 0; i < modifiedItems.Count; i++)
            {
                // Get current well data.
                IPositionedItem item = modifiedItems[i] as IPositionedItem;
                WellCoordinate coordinate = item.Position as WellCoordinate;

                // Get panel well index.
                int index = coordinate.ColumnIndex + coordinate.RowIndex * Columns;
                (_panel.Children[index] as DataWell).Content = item.Content;
            }
        }

        /// <summary>
        /// Updates wells item selection status. 
        /// </summary>
        protected virtual void UpdateSelection()
        {
            if (IsLoaded && _panel != null)
            {
                WellCoordinateCollection selection = Selection;

                if (selection != null)
                {
                    // Mark selected wells.
                    int index = 0;
                    for (int i = 0; i < Rows; i++)
                    {
                        string row = ((char)(65 + i)).ToString() + ":";
                        for (int j = 0; j < Columns; j++)
                        {
                            string wellID = row + (j + 1).ToString();
                            // The selection holds keys in the "A:1" form. Wells not in it are
                            // explicitly deselected.
                            Selector.SetIsSelected(_panel.Children[index], selection.Contains(wellID));
                            ++index;
                        }
                    }
                }
            }
        }

        private bool _isRefreshing;

        /// <summary>
        /// Update UI from posted content. 
        /// </summary>
        private void RefreshUI()
        {
            try
            {
                // The flag drops re-entrant requests. Dispatcher.Invoke at ContextIdle blocks
                // until pending layout and render work has run.
                if (!_isRefreshing)
                {
                    _isRefreshing = true;

                    // Refresh UI after returing back to user thread.
                    Dispatcher.Invoke(new Action(() =>
                               {
                                   _isRefreshing = false;
                               }), DispatcherPriority.ContextIdle, null);
                }
            }
            catch
            {

            }
        }

        /// <summary>
        /// Reset Zoom and translation properties. This operation requires on ItemSource manipulation (such as delete/add).
        /// </summary>
        private void RefreshZoom()
        {
            if ( _isZoomInvalid && _plateTransformer != null)
            {
                _isZoomInvalid = false;
                // Reset Zoom without inner ChangeView and UpdateLayout.
                _plateTransformer.ZoomTo(_plateTransformer.Origin, 1, 1);
            }
        }

        private UIElement GetChildAt(Point manipulationOrigin)
        {
            // determine manipulationOrigin is on headers
            bool isOnRows = _rows != null && manipulationOrigin.X < _rows.ActualWidth;
            bool isOnColumns = _columns != null && manipulationOrigin.Y < _columns.ActualHeight;

            if (isOnRows)
            {
                // A tap anywhere on the row or column headers maps to the first header button,
                // because every header click does the same thing, ResetZoom.
                return _rows.Children[0];
            }
            else if (isOnColumns)
            {
                return _columns.Children[0];
            }

            int childIndex = GetChildIndex(manipulationOrigin);
            // A point left of or above the wells panel counts as a header tap. Indices past the
            // last well return null, so nothing is clicked.
            if (childIndex < 0 && _rows != null)
                return _rows.Children[0];
            if (childIndex < _panel.Children.Count)
                return _panel.Children[childIndex];
            return null;
        }

        private int GetChildIndex(Point point)
        {
            int row;
            int col;
            Point pointT = GetRowColFromPoint(point, out row, out col);

            // determine point is out/left of the panel
            if (pointT.X < 0 || pointT.Y < 0)
                return -1;

            // Row-major index: row 2, column 3 on a 12-column plate gives 2*12+3 = 27. Column is
            // not clamped, so a point right of the panel can map into the next row.
            return row * Columns + col;
        }

        private Point GetRowColFromPoint(Point point, out int row, out int col)
        {
            Point panelPoint = TransformToDescendant(_panel).Transform(point);
            // Cell size comes from the untransformed ActualWidth and ActualHeight, while the point
            // goes through the full element-to-panel transform, including render zoom. The indices
            // are therefore in real plate cells.
            col = (int)(panelPoint.X / (_panel.ActualWidth / Columns));
            row = (int)(panelPoint.Y / (_panel.ActualHeight / Rows));
            return panelPoint;
        }

        private double _textWidth;

        /// <summary>
        /// Calculates font size for readings that will be displayed in the wells.
        /// </summary>
        /// <param name="scaleX">Current zoom on X axe.</param>
        /// <returns>Font size value.</returns>
        private double CalcWellFontSize(double scaleX)
        {
            if (_textWidth < 1)
            {
                // Measure sample text.
                string text = "123456.E+08";
                Typeface typeface = new Typeface(FontFamily, FontStyle, FontWeight, FontStretch);
                FormattedText formatedText = new FormattedText(text, System.Globalization.CultureInfo.CurrentCulture, FlowDirection.LeftToRight, typeface, MinFontSize, Brushes.Black);
                // The width is an estimate for 8 characters (6 plus 2) at MinFontSize, from the
                // average width of the sample. It is measured once and cached.
                _textWidth = (formatedText.Width / text.Length) * (6 + 2);
            }

            double itemViewWidth = _panel.RenderSize.Width / Columns;
            itemViewWidth *= _plateTransformer.ScaleX;

            // Calculate the required font size. Max allowed size is MaxFontSize.
            double fontSize = (MinFontSize) * (itemViewWidth - 8) / _textWidth;
            // Avoid expure calculations
            if (fontSize < 0) fontSize = 1;

            // Above twice MaxFontSize the wells are wide enough for the fuller zoomed-in format.
            if (fontSize > MaxFontSize * 2)
            {
                StringFormat = MaxZoomStringFormat;
            }
            else
            {
                StringFormat = MinZoomStringFormat;
            }

            double newFontSize = Math.Round(Math.Min(fontSize, MaxFontSize), 1);
            // The font is set again only on changes of more than 0.5, which avoids re-layout of
            // all well text on tiny zoom steps.
            if (Math.Abs(TextBlock.GetFontSize(_panel) - newFontSize) > 0.5)
            {
                // Update Font Size UI property.
                TextBlock.SetFontSize(_panel, newFontSize);
            }
            return newFontSize;
        }

        /// <summary>
        /// Get mouse position relative to data plate
        /// </summary>
        /// <param name="manipulators">A collection of manipulators - fingers/pens.</param>
        /// <param name="manipulationOrigin">The origin of the manipulation.</param>
        /// <param name="displayOrigin">An indicator whether or not the user zoom around a specific position, this position shoud be displayed.</param>
        /// <returns>The scale origin relative to the wells panel.</returns>
        private Point GetScaleOrigin(IEnumerable<IManipulator> manipulators, Point manipulationOrigin, bool displayOrigin)
        {
            int manipulatorCount = 0;
            Point originInPanel = new Point(0, 0);
            Point lastPoint = new Point();
            // Determinate scale position (relative to screen content).
            Point p = new Point();
            foreach (IManipulator man in manipulators)
            {
                ++manipulatorCount;
                p = man.GetPosition(_panel);
                // Manipulator positions go into the transformer's frame. Their average is the
                // pinch center.
                p = _panel.RenderTransform.Transform(p);
                originInPanel.X += p.X;
                originInPanel.Y += p.Y;

                if (manipulatorCount == 1)
                {
                    lastPoint = p;
                }
            }

            if (GetTemplateChild("zoomRectangle") is Rectangle zoomRect)
            {
                if (displayOrigin && manipulatorCount == 2)
                {
                    // Add zoom indicator
                    int scaleMargin = 4;
                    double w = 0;
                    double h = 0;
                    w = Math.Abs(lastPoint.X - p.X) / scaleMargin;
                    h = Math.Abs(lastPoint.Y - p.Y) / scaleMargin;
                    zoomRect.Width = Math.Abs(w);
                    zoomRect.Height = Math.Abs(h);
                    // The indicator is a quarter of the span between the two fingers, centered
                    // between them.
                    Canvas.SetLeft(zoomRect, (lastPoint.X + p.X - w) / 2);
                    Canvas.SetTop(zoomRect, (lastPoint.Y + p.Y - h) / 2);
                    zoomRect.Visibility = Visibility.Visible;
                }
            }

            if (manipulatorCount > 0)
            {
                originInPanel.X /= manipulatorCount;
                originInPanel.Y /= manipulatorCount;
                return originInPanel;
            }
            else
            {
                // With no manipulators, the manipulation origin is used, mapped through the
                // panel's render transform.
                return _panel.RenderTransform.Transform(manipulationOrigin);
            }
        }

        private DataWell GetDataWell(WellCoordinate pos)
        {
            // Returns null while the panel has not built this well yet.
            int index = pos.RowIndex * Columns + pos.ColumnIndex;
            if (_panel == null || index >= _panel.Children.Count)
                return null;
            return _panel.Children[index] as DataWell;
        }

        #region Event Handlers

        private void DataPlate_LayoutUpdated(object sender, EventArgs e)
        {
            // Invoke when layout have been updated, but before it has been rendered.
            if (Results != null && IsBusy && !_isLoadingItems)
            {
                RefreshZoom();
                // Stop busy indication
                IsBusy = false;
            }
        }

        /// <summary>
        /// Occurs when the control framework has loaded the object, which provides an opportunity to finish initializing the object. For example, you can search the object tree for specific elements.
        /// </summary>
        /// <param name="sender">Object that raised the event.</param>
        /// <param name="e">Event args.</param>
        private void DataPlate_Loaded(object sender, RoutedEventArgs e)
        {
            // Wells must exist before Update and UpdateSelection, which index panel children.
            InitializePlate();
            Update();
            UpdateSelection();
            if (CurrentWell != null)
                OnCurrentWellChanged(null, CurrentWell);
        }

        private void ResultsCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (e.Action == NotifyCollectionChangedAction.Add)
            {
                // Adds update only the affected wells. Every other change re-renders the whole
                // plate through Update.
                AddNewResults(e.NewStartingIndex, e.NewItems);
            }
            else
            {
                Update();
            }
        }

        private void SelectionCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            UpdateSelection();
        }

        /// <summary>
        /// Occurs when clicking timer reaches its specified interval.
        /// </summary>
        /// <param name="sender">Timer as the sender of this event.</param>
        /// <param name="e">The event args.</param>
        private void ClickTimer_Tick(object sender, EventArgs e)
        {
            _clickTimer.Stop();

            // A single click is reported only if no second click arrived before the interval
            // ended.
            if (!_isDoubleClick)
            {
                OnWellButtonClicked(_buttonClicked, null);
            }
            else
                _isDoubleClick = false;
        }

        /// <summary>
        /// occurs when the left mouse button clicked on one of the wells.
        /// </summary>
        /// <param name="sender">The sender item - the well/header button.</param>
        /// <param name="e">The event argument.</param>
        private void Button_Click(object sender, RoutedEventArgs e)
        {
            // A pending click means this is the second click.
            if (_clickTimer.IsEnabled)
            {
                // Double click executed.
                _isDoubleClick = true;
                _clickTimer.Stop();

                if (CanUserZoom)
                {
                    // Get point where double tap was made.
                    Point point = Mouse.GetPosition(_panel);
                    OnDoubleTapDetected(point);
                }
                _isDoubleClick = false;
                return;
            }
            else
                _isDoubleClick = false;

            // Backed-up clicked button.
            Button button = e.OriginalSource as Button;

            // Columns of 0 would break the index-to-coordinate division in OnWellButtonClicked.
            if (button == null || Columns == 0)
                return;

            // Execute header button click event if not a well button sender .
            if (button.Parent != _panel)
            {
                OnHeaderButtonClicked(button, e);
                return;
            }

            if ((DateTime.Now - _panStoppedTime).TotalMilliseconds <= 500)
            {
                // Prevent clicking when pan operation completed.
            }
            else
            {
                TimeSpan timeElapsed = DateTime.Now - _lbuttonDownTime;
                // Only a press shorter than 60% of DoubleTapInterval waits for a second tap. With
                // the default 250 ms that is 150 ms. Longer presses report at once.
                var threshold = TimeSpan.FromMilliseconds(DoubleTapInterval.TotalMilliseconds * 0.6);
                // Check if the press was short enough to wait for a double tap.
                if (timeElapsed < threshold && IsDoubleTapZoomEnabled)
                {
                    // Backed well sender as clicked well.
                    _buttonClicked = button;

                    // Start timer. Check for double click event will be made here.
                    _clickTimer.Interval = DoubleTapInterval;
                    // The timer runs at Background priority, so the delayed single click fires
                    // after pending input.
                    _clickTimer.Start();
                }
                else
                {
                    OnWellButtonClicked(button, e);
                }
            }
        }

        #endregion

    }
}
