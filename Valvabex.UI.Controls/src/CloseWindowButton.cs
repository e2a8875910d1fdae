/*
 * A button for dialog templates that records a result on its parent window and then closes that
 * window. On click it copies DialogResult into a DialogWindow's DialogWindowResult, lets the
 * normal Click and Command processing run, and then closes the window. Closing works in steps: a
 * MessageDialog first receives this button's MessageBoxResult, then a bubbling DialogCloseRequest
 * event is raised. A window with CanCloseOnRequest set stops there. Otherwise, if the window has
 * no DialogResult yet, a modal window gets one and a modeless window is closed. When its template
 * is applied inside a MessageDialog, the button hides itself if its MessageBoxResult is not part
 * of that dialog's MessageBoxButton set.
 */
namespace Valvabex.UI.Controls
{
    using System.Reflection;
    using System.Windows;

    /// <summary>
    /// Interaction logic for CloseWindowButton.xaml.
    /// </summary>
    public class CloseWindowButton : System.Windows.Controls.Button
    {
        #region Public members

        #region public static readonly DependencyProperty DialogResultProperty...

        /// <summary>
        /// The value this button reports. OnClick copies it into DialogWindowResult, and
        /// CloseParentWindow uses it as Window.DialogResult when the window is modal.
        /// </summary>
        public static readonly DependencyProperty DialogResultProperty =
            DependencyProperty.Register("DialogResult", typeof(bool), typeof(CloseWindowButton),
                new PropertyMetadata(OnDialogResultChanged));

        #endregion public static readonly DependencyProperty DialogResultProperty...

        #region public static readonly DependencyProperty MessageBoxResultProperty...

        /// <summary>
        /// No default is given, so the value starts as MessageBoxResult.None, and OnApplyTemplate
        /// collapses such a button inside a MessageDialog until a concrete result is set.
        /// </summary>
        public static readonly DependencyProperty MessageBoxResultProperty =
            DependencyProperty.Register("MessageBoxResult", typeof(MessageBoxResult), typeof(CloseWindowButton),
                new PropertyMetadata());

        #endregion public static readonly DependencyProperty MessageBoxResultProperty...

        #region public bool DialogResult...

        public bool DialogResult
        {
            get
            {
                return (bool)GetValue(DialogResultProperty);
            }
            set
            {
                SetValue(DialogResultProperty, value);
            }
        }

        #endregion public bool DialogResult...

        #region public MessageBoxResult MessageBoxResult...

        public MessageBoxResult MessageBoxResult
        {
            get
            {
                return (MessageBoxResult)GetValue(MessageBoxResultProperty);
            }
            set
            {
                SetValue(MessageBoxResultProperty, value);
            }
        }

        #endregion public MessageBoxResult MessageBoxResult...

        #endregion Public members

        /// <summary>
        /// Initializes the <see cref="CloseWindowButton"/> static.
        /// </summary>
        static CloseWindowButton()
        {
            // Points the default style key at this type, so the theme style keyed by
            // CloseWindowButton is used instead of the plain Button style.
            DefaultStyleKeyProperty.OverrideMetadata(typeof(CloseWindowButton),
                new FrameworkPropertyMetadata(typeof(CloseWindowButton)));
        }

        #region OnClick()

        /// <summary>
        /// Called when the <see cref="E:CloseWindowButton.Click" /> event occurs.
        /// </summary>
        protected override void OnClick()
        {
            // The result is stored before base.OnClick, so Click handlers and the bound Command
            // already see it on the window. Parents that are not DialogWindow are skipped.
            if (Window.GetWindow(this) is DialogWindow window)
            {
                window.DialogWindowResult = DialogResult;
            }

            base.OnClick();

            // Closing comes last, after Click handlers and the Command have run.
            CloseParentWindow();
        }

        #endregion OnClick()

        #region OnDialogResultChanged

        private static void OnDialogResultChanged(DependencyObject target, DependencyPropertyChangedEventArgs e)
        {

        }

        #endregion OnDialogResultChanged

        #region OnApplyTemplate

        /// <summary>
        /// When overridden in a derived class, is invoked whenever application code or internal processes (such as a rebuilding layout pass) call <see cref="M:System.Windows.Controls.Control.ApplyTemplate" />. In simplest terms, this means the method is called just before a UI element displays in an application. For more information, see Remarks.
        /// </summary>
        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            // Only a parent MessageDialog is checked; anywhere else the button keeps the
            // visibility its style or markup gives it. For example, with MessageBoxButton.OK, a
            // Yes button is collapsed and an OK button stays visible.
            if (Window.GetWindow(this) is MessageDialog window)
            {
                switch (MessageBoxResult)
                {
                    case MessageBoxResult.Yes:
                        if (window.MessageBoxButton != MessageBoxButton.YesNo && window.MessageBoxButton != MessageBoxButton.YesNoCancel)
                        {
                            Visibility = Visibility.Collapsed;
                        }
                        break;
                    case MessageBoxResult.OK:
                        if (window.MessageBoxButton != MessageBoxButton.OK && window.MessageBoxButton != MessageBoxButton.OKCancel)
                        {
                            Visibility = Visibility.Collapsed;
                        }
                        break;
                    case MessageBoxResult.No:
                        if (window.MessageBoxButton != MessageBoxButton.YesNo && window.MessageBoxButton != MessageBoxButton.YesNoCancel)
                        {
                            Visibility = Visibility.Collapsed;
                        }
                        break;
                    case MessageBoxResult.Cancel:
                        if (window.MessageBoxButton != MessageBoxButton.OKCancel && window.MessageBoxButton != MessageBoxButton.YesNoCancel)
                        {
                            Visibility = Visibility.Collapsed;
                        }
                        break;
                    // A button left at None is always hidden in a MessageDialog. Any value not
                    // listed above leaves the visibility unchanged.
                    case MessageBoxResult.None:
                        Visibility = Visibility.Collapsed;
                        break;
                    default:
                        break;
                }
            }
        }

        #endregion OnApplyTemplate

        #region CloseParentWindow()

        /// <summary>
        /// Closes the parent dialog window
        /// </summary>
        private void CloseParentWindow()
        {
            Window window = Window.GetWindow(this);

            if (window is MessageDialog messageBox)
            {
                // The result is written before the close request is raised, so DialogCloseRequest
                // handlers can read it from the dialog.
                messageBox.MessageBoxResult = MessageBoxResult;
            }

            // The event bubbles from this button up to the window, where DialogCloseRequest
            // handlers on the window receive it.
            RaiseEvent(new RoutedEventArgs(DialogWindow.DialogCloseRequestEvent));

            // With CanCloseOnRequest set, the window is left open and closing is left to the
            // DialogCloseRequest handlers.
            if (window is DialogWindowBase baseWindow && baseWindow.CanCloseOnRequest)
            {
                return;
            }

            // Nothing more happens when there is no parent window, or when a result is already
            // set, for example by a handler that closed the dialog.
            if (window != null && window.DialogResult == null)
            {
                // Reads Window's non-public _showingAsDialog field to learn whether the window was
                // opened with ShowDialog, because WPF accepts a DialogResult only on such a
                // window.
                if ((bool)(typeof(Window)
                    .GetField("_showingAsDialog", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance)
                    .GetValue(window)))
                {
                    // Setting DialogResult on a modal window ends ShowDialog, and ShowDialog
                    // returns this value.
                    window.DialogResult = DialogResult;
                }
                else
                {
                    // A modeless window cannot take a DialogResult, so it is closed directly.
                    window.Close();
                }
            }
        }

        #endregion CloseParentWindow()
    }
}
