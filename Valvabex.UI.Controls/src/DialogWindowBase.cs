using System;
using System.ComponentModel;
using System.Windows;

namespace Valvabex.UI.Controls
{
    /// <summary>
    /// Custom dialog box base
    /// </summary>
    public class DialogWindowBase : Window
    {
        #region fields

        /// <summary>
        /// True once this class has set IsOpen itself after the first render. It stops
        /// OnIsOpenChanged from calling ShowDialog on a window that is already showing.
        /// </summary>
        private bool _isOpenInternalChanged;
        /// <summary>
        /// Makes the first-render handling run only once per instance.
        /// </summary>
        private bool _isOpen;

        /// <summary>
        /// Open state in both directions. Setting it true on a window that is not yet showing calls
        /// ShowDialog, and setting it false closes a visible window.
        /// </summary>
        public static readonly DependencyProperty IsOpenProperty =
            DependencyProperty.Register("IsOpen", typeof(bool), typeof(DialogWindowBase),
            new PropertyMetadata(OnIsOpenChanged));

        /// <summary>
        /// When true, CloseWindowButton leaves closing to DialogCloseRequest handlers. CloseDialog
        /// honours it only for a modeless window.
        /// </summary>
        public static readonly DependencyProperty CanCloseOnRequestProperty =
            DependencyProperty.Register("CanCloseOnRequest", typeof(bool), typeof(DialogWindowBase),
            new PropertyMetadata());

        public static readonly RoutedEvent DialogCloseRequestEvent = EventManager.RegisterRoutedEvent(
            "DialogCloseRequest", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(DialogWindowBase));

        public static readonly RoutedEvent DialogOpenedEvent = EventManager.RegisterRoutedEvent(
            "DialogOpened", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(DialogWindowBase));


        #endregion fields

        #region overrides

        /// <summary>
        /// Called by WPF framework when user is trying to close a dialog.
        /// </summary>
        /// <param name="e"></param>
        protected override void OnClosing(CancelEventArgs e)
        {
            // IsClosing lets OnIsOpenChanged skip calling Close while the Closing handlers are
            // still running.
            IsClosing = true;
            base.OnClosing(e);
            IsClosing = false;

            // A handler cancelled the close. Any DialogResult set for it is cleared, the window is
            // marked open again and DialogOpened is raised again.
            if (e.Cancel)
            {
                if (IsModal)
                {
                    DialogResult = null;
                }
                IsOpen = true;

                RoutedEventArgs eventArgs = new RoutedEventArgs(DialogOpenedEvent);
                RaiseEvent(eventArgs);
            }
        }

        /// <summary>
        /// Called by WPF framework after a dialog has been closed.
        /// </summary>
        /// <param name="e"></param>
        protected override void OnClosed(EventArgs e)
        {
            // Keeps IsOpen, and anything bound to it, in step once the window has closed.
            IsOpen = false;
            base.OnClosed(e);
        }

        /// <summary>
        /// The <see cref="RenderSize"/> property is Unset when this method is executed.
        /// </summary>
        /// <param name="e"></param>
        protected override void OnContentRendered(EventArgs e)
        {
            base.OnContentRendered(e);

            // Only the first content render marks the window open.
            if (_isOpen == true)
            {
                return;
            }

            // Assignments run right to left, so both flags are true before IsOpen changes. The
            // change handler then raises DialogOpened without calling ShowDialog.
            IsOpen = _isOpenInternalChanged = _isOpen = true;
        }

        /// <summary>
        /// Called by WPF framework on window rendering.
        /// </summary>
        /// <param name="drawingContext"></param>
        protected override void OnRender(System.Windows.Media.DrawingContext drawingContext)
        {
            base.OnRender(drawingContext);

            if (_isOpen == true)
            {
                return;
            }

            // A window without content is marked open on its first render instead of waiting for
            // OnContentRendered.
            if (Content == null)
            {
                IsOpen = _isOpenInternalChanged = _isOpen = true;
            }
        }
        #endregion overrides

        #region properties


        /// <summary>
        /// Gets whether a window is in a closing state.
        /// </summary>
        public bool IsClosing { get; protected set; }

        private static void OnIsOpenChanged(DependencyObject target, DependencyPropertyChangedEventArgs e)
        {
            // target is always a DialogWindowBase, because the property is registered on that
            // type.
            DialogWindowBase window = target as DialogWindowBase;

            if (window.IsOpen == false)
            {
                // IsClosing avoids calling Close from inside OnClosing, and IsVisible avoids
                // closing a window that was never shown.
                if (window.IsVisible && !window.IsClosing)
                {
                    window.Close();
                }

                return;
            }

            RoutedEventArgs eventArgs = new RoutedEventArgs(DialogOpenedEvent);
            window.RaiseEvent(eventArgs);

            // The window is already showing here, and ShowDialog throws on a visible window.
            if (window._isOpenInternalChanged)
            {
                return;
            }

            // Blocks until the dialog closes.
            window.ShowDialog();
        }

        /// <summary>
        /// Specifies whether a window is opened or not.
        /// </summary>
        public bool IsOpen
        {
            get { return (bool)GetValue(IsOpenProperty); }
            set { SetValue(IsOpenProperty, value); }
        }

        public bool CanCloseOnRequest
        {
            get { return (bool)GetValue(CanCloseOnRequestProperty); }
            set { SetValue(CanCloseOnRequestProperty, value); }
        }

        /// <summary>
        /// True only while the window is shown with ShowDialog. The value comes from Window's
        /// private _showingAsDialog field, read by reflection.
        /// </summary>
        public bool IsModal
        {
            get
            {
                return (bool)(typeof(Window)
                    .GetField("_showingAsDialog", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance)
                    .GetValue(this));
            }
        }

        #endregion properties

        #region methods

        /// <summary>
        /// Closes a dialog with specified DialogResult.
        /// </summary>
        /// <param name="dialogResult">A DialogResult that the dialog box will be closed with.</param>
        public void CloseDialog(bool dialogResult)
        {
            // Handlers run before any result is applied. If one of them sets DialogResult, the
            // argument is ignored.
            RaiseEvent(new RoutedEventArgs(DialogCloseRequestEvent));

            // An existing DialogResult means closing is already under way.
            if (DialogResult.HasValue == false)
            {
                if (IsModal)
                {
                    DialogResult = dialogResult;
                }
                else
                {
                    // A modeless window is closed only when CanCloseOnRequest is false and the
                    // window is visible. Otherwise closing is left to the handlers.
                    if (CanCloseOnRequest == false && IsVisible == true)
                    {
                        Close();
                    }
                }
            }
        }

        #endregion methods

        #region events

        /// <summary>
        /// A RoutedEvent to notify an application's Windows that a DialogCloseRequest was raised.
        /// </summary>
        public event RoutedEventHandler DialogCloseRequest
        {
            add
            {
                AddHandler(DialogCloseRequestEvent, value);
            }

            remove
            {
                RemoveHandler(DialogCloseRequestEvent, value);
            }
        }

        public event RoutedEventHandler DialogOpened
        {
            add
            {
                AddHandler(DialogOpenedEvent, value);
            }

            remove
            {
                RemoveHandler(DialogOpenedEvent, value);
            }
        }
        #endregion events
    }
}
