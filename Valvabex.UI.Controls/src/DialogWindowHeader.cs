/*
 * A header bar for dialog templates that carries bindable Help and Close button settings and a
 * corner radius, and lets the user drag the enclosing window. A left mouse press on the header
 * finds the nearest Window above it in the visual tree and starts a drag move, unless
 * CanUserMoveWindow is false. The other properties only store values for the header's template to
 * bind to.
 */
namespace Valvabex.UI.Controls
{
    using System.Windows;
    using System.Windows.Input;
    using System.Windows.Media;
    using Media = System.Windows.Media;

    /// <summary>
    /// Interaction logic for DialogWindowHeader.xaml.
    /// </summary>
    public class DialogWindowHeader : System.Windows.Controls.ContentControl
    {
        #region Public members

        #region public static readonly DependencyProperty HelpButtonVisibilityProperty...

        /// <summary>
        /// No default is given, so both button visibilities start as Visibility.Visible.
        /// </summary>
        public static readonly DependencyProperty HelpButtonVisibilityProperty =
            DependencyProperty.Register("HelpButtonVisibility", typeof(Visibility), typeof(DialogWindowHeader),
                new PropertyMetadata());

        #endregion public static readonly DependencyProperty HelpButtonVisibilityProperty...

        #region public static readonly DependencyProperty CloseButtonVisibilityProperty...

        public static readonly DependencyProperty CloseButtonVisibilityProperty =
            DependencyProperty.Register("CloseButtonVisibility", typeof(Visibility), typeof(DialogWindowHeader),
                new PropertyMetadata());

        #endregion public static readonly DependencyProperty CloseButtonVisibilityProperty...

        #region public static readonly DependencyProperty HelpCommandProperty...

        /// <summary>
        /// The command the template's Help button can bind to. It has no default, so it starts as
        /// null.
        /// </summary>
        public static readonly DependencyProperty HelpCommandProperty =
            DependencyProperty.Register("HelpCommand", typeof(ICommand), typeof(DialogWindowHeader),
                new PropertyMetadata());

        #endregion public static readonly DependencyProperty HelpCommandProperty...

        #region public static readonly DependencyProperty CanUserMoveWindowProperty...

        /// <summary>
        /// Defaults to true, so a header can drag its window unless this is turned off.
        /// </summary>
        public static readonly DependencyProperty CanUserMoveWindowProperty =
            DependencyProperty.Register("CanUserMoveWindow", typeof(bool), typeof(DialogWindowHeader),
                new PropertyMetadata(true));

        #endregion public static readonly DependencyProperty CanUserMoveWindowProperty...

        #region public static readonly DependencyProperty CornerRadiusProperty...

        /// <summary>
        /// Defaults to a zero radius on every corner.
        /// </summary>
        public static readonly DependencyProperty CornerRadiusProperty =
            DependencyProperty.Register("CornerRadius", typeof(CornerRadius), typeof(DialogWindowHeader),
                new PropertyMetadata());

        #endregion public static readonly DependencyProperty CornerRadiusProperty...

        #region public Visibility HelpButtonVisibility...

        public Visibility HelpButtonVisibility
        {
            get
            {
                return (Visibility)GetValue(HelpButtonVisibilityProperty);
            }
            set
            {
                SetValue(HelpButtonVisibilityProperty, value);
            }
        }

        #endregion public Visibility HelpButtonVisibility...

        #region public Visibility CloseButtonVisibility...

        public Visibility CloseButtonVisibility
        {
            get
            {
                return (Visibility)GetValue(CloseButtonVisibilityProperty);
            }
            set
            {
                SetValue(CloseButtonVisibilityProperty, value);
            }
        }

        #endregion public Visibility CloseButtonVisibility...

        #region public ICommand HelpCommand...

        public ICommand HelpCommand
        {
            get
            {
                return (ICommand)GetValue(HelpCommandProperty);
            }
            set
            {
                SetValue(HelpCommandProperty, value);
            }
        }

        #endregion public ICommand HelpCommand...

        #region public bool CanUserMoveWindow...

        public bool CanUserMoveWindow
        {
            get
            {
                return (bool)GetValue(CanUserMoveWindowProperty);
            }
            set
            {
                SetValue(CanUserMoveWindowProperty, value);
            }
        }

        #endregion public bool CanUserMoveWindow...

        #region public CornerRadius CornerRadius...

        public CornerRadius CornerRadius
        {
            get
            {
                return (CornerRadius)GetValue(CornerRadiusProperty);
            }
            set
            {
                SetValue(CornerRadiusProperty, value);
            }
        }

        #endregion public CornerRadius CornerRadius...

        #endregion Public members

        /// <summary>
        /// Initializes the <see cref="DialogWindowHeader"/> static.
        /// </summary>
        static DialogWindowHeader()
        {
            // Makes the theme style keyed by DialogWindowHeader supply the default template.
            DefaultStyleKeyProperty.OverrideMetadata(typeof(DialogWindowHeader),
                new FrameworkPropertyMetadata(typeof(DialogWindowHeader)));
        }

        #region OnMouseLeftButtonDown

        /// <summary>
        /// Called before the MouseLeftButtonDown event occurs.
        /// </summary>
        /// <param name="e"></param>
        protected override void OnMouseLeftButtonDown(MouseButtonEventArgs e)
        {
            // The base handler runs first, so anything attached through it still sees the press
            // before the drag starts.
            base.OnMouseLeftButtonDown(e);

            if (CanUserMoveWindow == true)
            {
                // The window is found by walking the visual tree, so the header works in any
                // Window, not only in a DialogWindow.
                Window window = FindParentWindow();

                if (window != null)
                {
                    // DragMove needs the left button to be down; calling it from this left-button
                    // handler meets that need. It blocks until the button is released.
                    window.DragMove();
                }
            }
        }

        #endregion OnMouseLeftButtonDown

        #region private Window FindParentWindow()...

        private Window FindParentWindow()
        {
            // Starts at the direct visual parent, so the header itself is never returned.
            DependencyObject parent = VisualTreeHelper.GetParent(this);
            // Walks up one visual parent at a time and stops at the first Window. If the header is
            // not yet in a window's visual tree, the walk reaches the root and returns null.
            while (parent != null)
            {
                Window window = parent as Window;

                if (window != null)
                {
                    return window;
                }

                parent = VisualTreeHelper.GetParent(parent);
            }

            // With null, OnMouseLeftButtonDown does not try to drag anything.
            return null;
        }

        #endregion private Window FindParentWindow()...
    }
}
