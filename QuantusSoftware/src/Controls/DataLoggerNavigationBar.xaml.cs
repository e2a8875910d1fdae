namespace Valvabex.Instruments.DataLogger.Controls {
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Input;

    /// <summary>
    /// Interaction logic for DataLogger.Controls.NavigationBar.xaml
    /// </summary>
    public partial class DataLoggerNavigationBar : UserControl {
        public DataLoggerNavigationBar() {
            InitializeComponent();
        }

        #region "properties"

        /// <summary>
        /// Declaration of the CanDragMoveWindow DependencyProperty
        /// </summary>
        public static readonly DependencyProperty CanDragMoveWindowProperty = DependencyProperty.Register(
                        "CanDragMoveWindow",
                        typeof(bool),
                        typeof(DataLoggerNavigationBar),
                        new PropertyMetadata(false, new PropertyChangedCallback(OnCanDragMoveWindowChanged)));

        /// <summary>
        /// Gets or sets wether the user can drag the window by this control(the NavigationBar control)
        /// </summary>
        public bool CanDragMoveWindow {
            get { return (bool)GetValue(CanDragMoveWindowProperty); }
            set { SetValue(CanDragMoveWindowProperty, value); }
        }

        /// <summary>
        /// Invoked when the value of CanDragMoveWindowProperty has changed
        /// </summary>
        /// <param name="d">The instance of NavigationBar which has the property value changed</param>
        /// <param name="e">The EventArgs which contains information about the value change</param>
        private static void OnCanDragMoveWindowChanged(DependencyObject d, DependencyPropertyChangedEventArgs e) {

        }



        /// <summary>
        /// Register the CanMaximizeRestoreWindowProperty
        /// </summary>
        public static readonly DependencyProperty CanMaximizeRestoreWindowProperty = DependencyProperty.Register(
                    "CanMaximizeRestoreWindow",
                    typeof(bool),
                    typeof(DataLoggerNavigationBar),
                    new PropertyMetadata(false, new PropertyChangedCallback(OnCanMaximizeRestoreWindowChanged)));

        /// <summary>
        /// Gets or sets wether the user can maximize or restore the window by clicking this control(the NavigationBar control)
        /// </summary>
        public bool CanMaximizeRestoreWindow {
            get { return (bool)GetValue(CanMaximizeRestoreWindowProperty); }
            set { SetValue(CanMaximizeRestoreWindowProperty, value); }
        }

        /// <summary>
        /// Invoked when the value of CanMaximizeRestoreWindowProperty has changed
        /// </summary>
        /// <param name="d">The instance of NavigationBar which has the property value changed</param>
        /// <param name="e">The EventArgs which contains information about the value change</param>
        private static void OnCanMaximizeRestoreWindowChanged(DependencyObject d, DependencyPropertyChangedEventArgs e) {

        }
        #endregion

        /// <summary>
        /// A left press starts DragMove only when CanDragMoveWindow is true; DragMove blocks until
        /// the button is released.
        /// </summary>
        protected override void OnMouseDown(MouseButtonEventArgs e) {
            base.OnMouseDown(e);

            // Any other button, or the middle or right button held down at the same time, leaves
            // the window alone.
            if (!IsLeftMouseButton(e) || !this.CanDragMoveWindow) {
                return;
            }

            Window window = this.GetParentWindow();
            if (window != null) {
                window.DragMove();
            }
        }

        /// <summary>
        /// Double-click toggles between Normal and Maximized; a Minimized window is set to Normal.
        /// </summary>
        protected override void OnMouseDoubleClick(MouseButtonEventArgs e) {
            base.OnMouseDoubleClick(e);

            if (!IsLeftMouseButton(e) || !this.CanMaximizeRestoreWindow) {
                return;
            }

            Window window = this.GetParentWindow();

            if (window != null) {
                window.WindowState = window.WindowState == WindowState.Normal ? WindowState.Maximized : WindowState.Normal;
            }
        }
 
        /// <summary>
        /// Walks the logical Parent chain rather than the visual tree; it returns null when the bar
        /// is not hosted inside a Window.
        /// </summary>
        private Window GetParentWindow() {
            FrameworkElement element = this.Parent as FrameworkElement;
            while (element != null) {
                Window window = element as Window;
                if (window != null) {
                    return window;
                }

                element = element.Parent as FrameworkElement;
            }

            return null;
        }
 
        /// <summary>
        /// True only for a left-button change while the middle and right buttons are both released,
        /// so chords are ignored.
        /// </summary>
        private static bool IsLeftMouseButton(MouseButtonEventArgs e) {
            return e.ChangedButton == MouseButton.Left && e.MiddleButton == MouseButtonState.Released && e.RightButton == MouseButtonState.Released;
        }


    }
}
