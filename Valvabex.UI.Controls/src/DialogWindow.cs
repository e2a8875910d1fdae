/*
 * A templated dialog window that exposes commands, button captions, button visibilities and style
 * hooks for its theme template to bind to. The Action and Cancel command callbacks give any
 * CloseWindowCommand a reference to this window. The window starts centred on its owner. After
 * loading, it re-centres with a short fade-in whenever its rendered size changes. Alt+F4 is
 * swallowed, and a native window hook greys out the system menu's Close item each time the window
 * is shown or hidden, so closing is meant to go through the template's buttons and the
 * DialogWindowBase close logic.
 */
namespace Valvabex.UI.Controls
{
    using System;
    using System.Runtime.InteropServices;
    using System.Windows;
    using System.Windows.Input;
    using System.Windows.Interop;
    using Valvabex.UI.Controls;
    using System.Windows.Media.Animation;

    using Media = System.Windows.Media;

    /// <summary>
    /// Interaction logic for DialogWindow.xaml.
    /// </summary>
    public class DialogWindow : DialogWindowBase
    {
        #region Public members

        #region public static readonly DependencyProperty ActionCommandProperty...

        /// <summary>
        /// Assigning a command triggers OnActionCommandChanged, which gives a CloseWindowCommand a
        /// reference to this window.
        /// </summary>
        public static readonly DependencyProperty ActionCommandProperty =
            DependencyProperty.Register("ActionCommand", typeof(ICommand), typeof(DialogWindow),
                new PropertyMetadata(OnActionCommandChanged));

        #endregion public static readonly DependencyProperty ActionCommandProperty...

        #region public static readonly DependencyProperty CancelCommandProperty...

        /// <summary>
        /// Assigning a command triggers OnCancelCommandChanged, which works the same way as the
        /// Action command callback.
        /// </summary>
        public static readonly DependencyProperty CancelCommandProperty =
            DependencyProperty.Register("CancelCommand", typeof(ICommand), typeof(DialogWindow),
                new PropertyMetadata(OnCancelCommandChanged));

        #endregion public static readonly DependencyProperty CancelCommandProperty...

        #region public static readonly DependencyProperty HelpCommandProperty...

        public static readonly DependencyProperty HelpCommandProperty =
            DependencyProperty.Register("HelpCommand", typeof(ICommand), typeof(DialogWindow),
                new PropertyMetadata());

        #endregion public static readonly DependencyProperty HelpCommandProperty...

        #region public static readonly DependencyProperty ActionButtonContentProperty...

        /// <summary>
        /// The caption defaults to the okButtonText resource string, so it follows the resource
        /// file.
        /// </summary>
        public static readonly DependencyProperty ActionButtonContentProperty =
            DependencyProperty.Register("ActionButtonContent", typeof(object), typeof(DialogWindow),
                new PropertyMetadata(Properties.Resources.okButtonText));

        #endregion public static readonly DependencyProperty ActionButtonContentProperty...

        #region public static readonly DependencyProperty CancelButtonContentProperty...

        /// <summary>
        /// The caption defaults to the fixed text "Cancel", unlike the Action caption, which comes
        /// from resources.
        /// </summary>
        public static readonly DependencyProperty CancelButtonContentProperty =
            DependencyProperty.Register("CancelButtonContent", typeof(object), typeof(DialogWindow),
                new PropertyMetadata("Cancel"));

        #endregion public static readonly DependencyProperty CancelButtonContentProperty...

        #region public static readonly DependencyProperty ActionButtonVisibilityProperty...

        /// <summary>
        /// No default is given, so the visibility properties below start as Visibility.Visible, the
        /// enum's zero value.
        /// </summary>
        public static readonly DependencyProperty ActionButtonVisibilityProperty =
            DependencyProperty.Register("ActionButtonVisibility", typeof(Visibility), typeof(DialogWindow),
                new PropertyMetadata());

        #endregion public static readonly DependencyProperty ActionButtonVisibilityProperty...

        #region public static readonly DependencyProperty CancelButtonVisibilityProperty...

        public static readonly DependencyProperty CancelButtonVisibilityProperty =
            DependencyProperty.Register("CancelButtonVisibility", typeof(Visibility), typeof(DialogWindow),
                new PropertyMetadata());

        #endregion public static readonly DependencyProperty CancelButtonVisibilityProperty...

        #region public static readonly DependencyProperty HelpButtonVisibilityProperty...

        public static readonly DependencyProperty HelpButtonVisibilityProperty =
            DependencyProperty.Register("HelpButtonVisibility", typeof(Visibility), typeof(DialogWindow),
                new PropertyMetadata());

        #endregion public static readonly DependencyProperty HelpButtonVisibilityProperty...

        #region public static readonly DependencyProperty CloseButtonVisibilityProperty...

        public static readonly DependencyProperty CloseButtonVisibilityProperty =
            DependencyProperty.Register("CloseButtonVisibility", typeof(Visibility), typeof(DialogWindow),
                new PropertyMetadata());

        #endregion public static readonly DependencyProperty CloseButtonVisibilityProperty...

        #region public static readonly DependencyProperty DialogWindowHeaderStyleProperty...

        /// <summary>
        /// A style the template can apply to the header, for example to a DialogWindowHeader.
        /// </summary>
        public static readonly DependencyProperty DialogWindowHeaderStyleProperty =
            DependencyProperty.Register("DialogWindowHeaderStyle", typeof(Style), typeof(DialogWindow),
                new FrameworkPropertyMetadata());

        #endregion public static readonly DependencyProperty DialogWindowHeaderStyleProperty...

        #region public static readonly DependencyProperty CornerRadiusProperty...

        /// <summary>
        /// Defaults to a zero radius on every corner.
        /// </summary>
        public static readonly DependencyProperty CornerRadiusProperty =
            DependencyProperty.Register("CornerRadius", typeof(CornerRadius), typeof(DialogWindow),
                new PropertyMetadata());

        #endregion public static readonly DependencyProperty CornerRadiusProperty...

        #region public static readonly DependencyProperty ContentBorderStyleProperty...

        public static readonly DependencyProperty ContentBorderStyleProperty =
            DependencyProperty.Register("ContentBorderStyle", typeof(Style), typeof(DialogWindow),
                new PropertyMetadata());

        #endregion public static readonly DependencyProperty ContentBorderStyleProperty...

        #region public static readonly DependencyProperty DialogWindowResultProperty...

        /// <summary>
        /// The result a CloseWindowButton writes here just before closing. It defaults to false and
        /// is separate from Window.DialogResult.
        /// </summary>
        public static readonly DependencyProperty DialogWindowResultProperty =
            DependencyProperty.Register("DialogWindowResult", typeof(Boolean), typeof(DialogWindow),
                new PropertyMetadata());

        #endregion public static readonly DependencyProperty DialogWindowResultProperty...

        #region public ICommand ActionCommand...

        public ICommand ActionCommand
        {
            get
            {
                return (ICommand)GetValue(ActionCommandProperty);
            }
            set
            {
                SetValue(ActionCommandProperty, value);
            }
        }

        #endregion public ICommand ActionCommand...

        #region public ICommand CancelCommand...

        public ICommand CancelCommand
        {
            get
            {
                return (ICommand)GetValue(CancelCommandProperty);
            }
            set
            {
                SetValue(CancelCommandProperty, value);
            }
        }

        #endregion public ICommand CancelCommand...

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

        #region public object ActionButtonContent...

        public object ActionButtonContent
        {
            get
            {
                return GetValue(ActionButtonContentProperty);
            }
            set
            {
                SetValue(ActionButtonContentProperty, value);
            }
        }

        #endregion public object ActionButtonContent...

        #region public object CancelButtonContent...

        public object CancelButtonContent
        {
            get
            {
                return GetValue(CancelButtonContentProperty);
            }
            set
            {
                SetValue(CancelButtonContentProperty, value);
            }
        }

        #endregion public object CancelButtonContent...

        #region public Visibility ActionButtonVisibility...

        public Visibility ActionButtonVisibility
        {
            get
            {
                return (Visibility)GetValue(ActionButtonVisibilityProperty);
            }
            set
            {
                SetValue(ActionButtonVisibilityProperty, value);
            }
        }

        #endregion public Visibility ActionButtonVisibility...

        #region public Visibility CancelButtonVisibility...

        public Visibility CancelButtonVisibility
        {
            get
            {
                return (Visibility)GetValue(CancelButtonVisibilityProperty);
            }
            set
            {
                SetValue(CancelButtonVisibilityProperty, value);
            }
        }

        #endregion public Visibility CancelButtonVisibility...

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

        #region public Style DialogWindowHeaderStyle...

        public Style DialogWindowHeaderStyle
        {
            get
            {
                return (Style)GetValue(DialogWindowHeaderStyleProperty);
            }
            set
            {
                SetValue(DialogWindowHeaderStyleProperty, value);
            }
        }

        #endregion public Style DialogWindowHeaderStyle...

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

        #region public Style ContentBorderStyle...

        public Style ContentBorderStyle
        {
            get
            {
                return (Style)GetValue(ContentBorderStyleProperty);
            }
            set
            {
                SetValue(ContentBorderStyleProperty, value);
            }
        }

        #endregion public Style ContentBorderStyle...

        #region public Boolean DialogWindowResult...

        public Boolean DialogWindowResult
        {
            get
            {
                return (Boolean)GetValue(DialogWindowResultProperty);
            }
            set
            {
                SetValue(DialogWindowResultProperty, value);
            }
        }

        #endregion public Boolean DialogWindowResult...

        #endregion Public members

        /// <summary>
        /// Initializes the <see cref="DialogWindow"/> static.
        /// </summary
        static DialogWindow()
        {
            // Makes the theme style keyed by DialogWindow supply the default template.
            DefaultStyleKeyProperty.OverrideMetadata(typeof(DialogWindow),
                new FrameworkPropertyMetadata(typeof(DialogWindow)));
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="DialogWindow"/> class.
        /// </summary>
        public DialogWindow()
        {
            // The first placement is left to WPF's CenterOwner; OnRenderSizeChanged keeps the
            // window centred when its size changes later.
            WindowStartupLocation = WindowStartupLocation.CenterOwner;
        }

        #region overrides

        /// <summary>
        /// Called when the RenderSize property changes.
        /// </summary>
        /// <param name="sizeInfo"></param>
        protected override void OnRenderSizeChanged(SizeChangedInfo sizeInfo)
        {
            // Re-centring starts only after loading and only when the previous size was at least
            // 1×1. This skips the first measure from an empty size, which WindowStartupLocation
            // already covers.
            base.OnRenderSizeChanged(sizeInfo);

            if ((IsLoaded == true) && (sizeInfo.PreviousSize.IsEmpty == false) &&
                (sizeInfo.PreviousSize.Height >= 1) && (sizeInfo.PreviousSize.Width >= 1))
            {

                // Only a window with an owner and CenterOwner startup is moved; otherwise the
                // user's or caller's position is kept.
                if ((Owner != null) && (WindowStartupLocation == WindowStartupLocation.CenterOwner))
                {
                    // Removes any running opacity animation so a new fade can start from a known
                    // state.
                    this.BeginAnimation(UIElement.OpacityProperty, null);

                    // The horizontal space left beside the window is split in half. For example,
                    // owner Left 100, owner width 800 and dialog width 400 give 100 + (800 − 400)
                    // / 2 = 300.
                    double left = Owner.ActualWidth - this.ActualWidth;
                    if (Owner.WindowState == WindowState.Maximized)
                    {
                        // With a maximized owner, Owner.Left is not added, so the half gap is used
                        // on its own as the screen position.
                        left = left / 2;
                    }
                    else
                    {
                        left = Owner.Left + (left / 2);
                    }

                    // The vertical position is found the same way, from the owner's height and
                    // Top.
                    double top = Owner.ActualHeight - this.ActualHeight;
                    if (Owner.WindowState == WindowState.Maximized)
                    {
                        top = top / 2;
                    }
                    else
                    {
                        top = Owner.Top + (top / 2);
                    }

                    // Clears any animations on Width and Height so the size currently set is not
                    // overridden by an animation.
                    this.BeginAnimation(WidthProperty, null);
                    this.BeginAnimation(HeightProperty, null);

                    // The window moves only when it is more than one device-independent pixel away
                    // from the centred spot. This stops tiny rounding changes from causing a fade.
                    if ((Math.Abs(this.Top - top) > 1) || (Math.Abs(this.Left - left) > 1))
                    {
                        // Fades the window in from fully transparent over 150 ms, so the jump to
                        // the new position is not visible.
                        this.BeginAnimation(UIElement.OpacityProperty, new DoubleAnimation(0, 1,
                            new Duration(TimeSpan.FromMilliseconds(150))));

                        // The move is queued on the dispatcher rather than done inside the
                        // size-changed callback, so it happens after the current layout pass.
                        this.Dispatcher.BeginInvoke(new Action(() =>
                        {
                            this.Top = top;
                            this.Left = left;
                        }));
                    }
                }
            }
        }

        #endregion overrides

        #region OnActionCommandChanged

        private static void OnActionCommandChanged(DependencyObject target, DependencyPropertyChangedEventArgs e)
        {
            // The property is registered on DialogWindow, so the target is this type or a
            // subclass.
            DialogWindow window = target as DialogWindow;

            // Only a CloseWindowCommand receives the window; any other ICommand, or a null value,
            // is left untouched.
            if (e.NewValue is CloseWindowCommand command)
            {
                command.Window = window;
            }
        }

        #endregion OnActionCommandChanged

        #region OnCancelCommandChanged

        private static void OnCancelCommandChanged(DependencyObject target, DependencyPropertyChangedEventArgs e)
        {
            DialogWindow window = target as DialogWindow;

            if (e.NewValue is CloseWindowCommand command)
            {
                // Same wiring as the Action command. If one CloseWindowCommand is shared by both
                // properties, it ends up holding the same window either way.
                command.Window = window;
            }
        }

        #endregion OnCancelCommandChanged

        #region private void CancelButton_Click(object sender, RoutedEventArgs e)...

        /// <summary>
        /// Called when [cancel button click].
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="RoutedEventArgs"/> instance containing the event data.</param>
        private void CancelButton_Click(object sender, RoutedEventArgs e)
        {
            // WPF closes a window opened with ShowDialog when DialogResult is set, and throws
            // InvalidOperationException if the window was not opened that way.
            DialogResult = false;
        }

        #endregion private void CancelButton_Click(object sender, RoutedEventArgs e)...

        #region private void OkButton_Click(object sender, RoutedEventArgs e)...

        /// <summary>
        /// Called when [ok button click].
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="RoutedEventArgs"/> instance containing the event data.</param>
        private void OkButton_Click(object sender, RoutedEventArgs e)
        {
            // Same rule as the cancel handler, but with a true result.
            DialogResult = true;
        }

        #endregion private void OkButton_Click(object sender, RoutedEventArgs e)...

        #region OnPreviewKeyDown

        /// <summary>
        /// Called before the PreviewKeyDown event occurs.
        /// </summary>
        /// <param name="e">The <see cref="KeyEventArgs"/> instance containing the event data.</param>
        protected override void OnPreviewKeyDown(KeyEventArgs e)
        {
            // While Alt is held, WPF reports the key as Key.System and puts the real key in
            // SystemKey, so F4 is checked there. Marking it handled stops Alt+F4 from closing the
            // window; other keys are not marked.
            if (Keyboard.Modifiers == ModifierKeys.Alt && e.SystemKey == Key.F4)
            {
                e.Handled = true;
            }
        }

        #endregion OnPreviewKeyDown

        #region OnSourceInitialized

        /// <summary>
        /// Raises the <see cref="E:System.Windows.Window.SourceInitialized"/> event.
        /// </summary>
        /// <param name="e">An <see cref="T:System.EventArgs"/> that contains the event data.</param>
        protected override void OnSourceInitialized(EventArgs e)
        {
            // The native window handle exists only from SourceInitialized on, so the hook can be
            // added no earlier than this.
            base.OnSourceInitialized(e);

            if (PresentationSource.FromVisual(this) is HwndSource hwndSource)
            {
                hwndSource.AddHook(HwndSourceHook);
            }
        }

        #region HwndSourceHook

        /// <summary>
        /// Win32 flags used with EnableMenuItem and the system-menu command ID for Close.
        /// </summary>
        private const uint MF_BYCOMMAND = 0x00000000;
        private const uint MF_GRAYED = 0x00000001;
        private const uint SC_CLOSE = 0x0000F060;
        /// <summary>
        /// The Win32 message sent when the window is about to be shown or hidden.
        /// </summary>
        private const int WM_SHOWWINDOW = 0x00000018;

        [DllImport("user32.dll")]
        private static extern IntPtr GetSystemMenu(IntPtr hWnd, bool bRevert);

        [DllImport("user32.dll")]
        private static extern bool EnableMenuItem(IntPtr hMenu, uint uIDEnableItem, uint uEnable);

        /// <summary>
        /// Receives every message to the window's handle. It never sets handled and always returns
        /// zero, so WPF's own processing of each message continues.
        /// </summary>
        private static IntPtr HwndSourceHook(IntPtr hwnd, int msg, IntPtr wParam, IntPtr lParam, ref Boolean handled)
        {
            switch (msg)
            {
                // Disable close when a window pops up or pops down
                case WM_SHOWWINDOW:
                    // Passing false returns the window's current system menu rather than resetting
                    // it to the default.
                    IntPtr menu = GetSystemMenu(hwnd, false);
                    if (menu != IntPtr.Zero)
                    {
                        // Greys out the Close item of the system menu, found by command ID. This
                        // is repeated on each show or hide.
                        EnableMenuItem(menu, SC_CLOSE, MF_BYCOMMAND | MF_GRAYED);
                    }
                    break;
            }

            return IntPtr.Zero;
        }

        #endregion HwndSourceHook

        #endregion OnSourceInitialized
    }
}
