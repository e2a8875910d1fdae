using System.Windows;
using System.Windows.Input;
using System.Windows.Controls;
using Valvabex.UI.Controls;

namespace Valvabex.Instruments.Ares.Controls
{
    /// <summary>
    /// Interaction logic for HeaderBar.xaml
    /// </summary>
    public partial class HeaderBar : UserControl
    {
        /// <summary>
        /// Constructor for HeaderBar user control class.
        /// </summary>
        public HeaderBar()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Initiate the window move action, through left mouse button down action.
        /// </summary>
        /// <param name="e">Mouse button down event argument</param>
        protected override void OnMouseDown(MouseButtonEventArgs e)
        {
            base.OnMouseDown(e);

            // A drag or toggle starts only on a plain left click with the middle and right buttons
            // released, and only when the matching property is enabled. Both properties default to
            // false.
            if (!IsLeftMouseButton(e) || (!CanDragMoveWindow))
            {
                return;
            }

            // Null here means the click landed inside a command source, such as a button on the
            // bar, or that no parent window was found. In both cases the window is left alone, so
            // the button still works normally.
            Window parent = GetParentWindow(e);
            if (parent != null)
            {
                // DragMove must be called while the left button is still down, so this stays in
                // OnMouseDown rather than in the mouse-up handler.
                parent.DragMove();
            }
        }

        /// <summary>
        /// Invokes a window maximize/restore action.
        /// </summary>
        /// <param name="e">Mouse button event arguments.</param>
        protected override void OnMouseDoubleClick(MouseButtonEventArgs e)
        {
            base.OnMouseDoubleClick(e);

            // The double click alternates between Maximized and Normal. A Minimized window goes to
            // Maximized, because it is not Normal.
            if (!IsLeftMouseButton(e) || (!CanMaximizeRestoreWindow))
            {
                return;
            }

            Window parent = GetParentWindow(e);
            if (parent != null)
            {
                parent.WindowState =
                    parent.WindowState == WindowState.Normal ?
                    WindowState.Maximized : WindowState.Normal;
            }
        }

        ///<summary>
        /// Gets or sets dependency property CanDragMoveWindowProperty to
        /// enable/disable dragging action with left mouse button down.
        ///</summary>
        public bool CanDragMoveWindow
        {
            get { return (bool)GetValue(CanDragMoveWindowProperty); }
            set { SetValue(CanDragMoveWindowProperty, value); }
        }

        ///<summary>
        /// Gets or sets dependency property CanMaximizeRestoreWindowProperty to
        /// enable/disable maximize/restore window action with mouse double click.
        ///</summary>
        public bool CanMaximizeRestoreWindow
        {
            get { return (bool)GetValue(CanMaximizeRestoreWindowProperty); }
            set { SetValue(CanMaximizeRestoreWindowProperty, value); }
        }

        /// <summary>
        /// Gets the parent window by casting it from the event argument "original sender".
        /// </summary>
        /// <param name="e">Routed event argument with original sender.</param>
        /// <returns>Parent window, if original sender is casted to a window.</returns>
        /// <remarks>The action with mouse down and double click can be used on
        /// items such as button, that contained in a window; thus preventing
        /// window to be dragged of maximized/restored. This methods takes it
        /// into account and prevent window drag/maximization in that case.</remarks>
        private Window GetParentWindow(RoutedEventArgs e)
        {
             DependencyObject origSender = e.OriginalSource as DependencyObject;
             // If any visual ancestor of the original source is an ICommandSource, the bar does
             // not treat the click as its own.
             if ((origSender != null) &&
                 (origSender.GetVisualParent<ICommandSource>() != null))
            {
                return null;
            }

            return this.GetVisualParent<Window>();
        }

        /// <summary>
        /// Checks whether mouse left button is pressed and other buttons released.
        /// </summary>
        /// <param name="e">Mouse button event argument.</param>
        /// <returns>False, if mouse left button is not pressed.</returns>
        private static bool IsLeftMouseButton(MouseButtonEventArgs e)
        {
            return ((e.ChangedButton == MouseButton.Left) &&
                    (e.MiddleButton == MouseButtonState.Released) &&
                    (e.RightButton == MouseButtonState.Released));
        }

        ///<summary>
        /// Defines the dependency property for enabling window dragging.
        ///</summary>
        public static readonly DependencyProperty CanDragMoveWindowProperty =
            DependencyProperty.Register("CanDragMoveWindow", typeof(bool), typeof(HeaderBar), new PropertyMetadata());

        ///<summary>
        /// Defines the dependency property for enabling window maximize/restore.
        ///</summary>
        public static readonly DependencyProperty CanMaximizeRestoreWindowProperty =
            DependencyProperty.Register("CanMaximizeRestoreWindow", typeof(bool), typeof(HeaderBar), new PropertyMetadata());
    }
}
