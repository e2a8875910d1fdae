namespace Valvabex.UI.Controls
{
    using System.Windows;
    using System.Windows.Media;
    using Media = System.Windows.Media;

    /// <summary>
    /// Interaction logic for IconContent.xaml.
    /// </summary>
    public class IconContent : System.Windows.Controls.ContentControl
    {
        #region public static readonly DependencyProperty MessageBoxImageProperty...

        /// <summary>
        /// Icon this element stands for. Inside a MessageDialog it shows only when it matches the
        /// dialog's MessageBoxImage.
        /// </summary>
        public static readonly DependencyProperty MessageBoxImageProperty =
            DependencyProperty.Register("MessageBoxImage", typeof(MessageBoxImage), typeof(IconContent),
                new PropertyMetadata());

        #endregion public static readonly DependencyProperty MessageBoxImageProperty...

        #region OnApplyTemplate

        /// <summary>
        /// When overridden in a derived class, is invoked whenever application code or internal processes (such as a rebuilding layout pass) call <see cref="M:System.Windows.Controls.Control.ApplyTemplate" />. In simplest terms, this means the method is called just before a UI element displays in an application. For more information, see Remarks.
        /// </summary>
        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            // Outside a MessageDialog the visibility is left as set. The check runs only when the
            // template is applied.
            if (FindParentWindow() is MessageDialog window)
            {
                // MessageBoxImage has aliases with equal values, such as Warning and Exclamation,
                // or Error, Hand and Stop. An element set to either name of a pair therefore
                // matches both.
                if (MessageBoxImage == window.MessageBoxImage)
                {
                    Visibility = Visibility.Visible;
                }
                else
                {
                    Visibility = Visibility.Collapsed;
                }
            }
        }

        #endregion OnApplyTemplate

        #region public MessageBoxImage MessageBoxImage...

        public MessageBoxImage MessageBoxImage
        {
            get
            {
                return (MessageBoxImage)GetValue(MessageBoxImageProperty);
            }
            set
            {
                SetValue(MessageBoxImageProperty, value);
            }
        }

        #endregion public MessageBoxImage MessageBoxImage...

        #region private Window FindParentWindow()...

        /// <summary>
        /// Returns the nearest Window ancestor in the visual tree, starting from the parent, or
        /// null if there is none.
        /// </summary>
        private Window FindParentWindow()
        {
            DependencyObject parent = VisualTreeHelper.GetParent(this);

            while (parent != null)
            {
                Window window = parent as Window;

                if (window != null)
                {
                    return window;
                }

                parent = VisualTreeHelper.GetParent(parent);
            }

            return null;
        }

        #endregion private Window FindParentWindow()...
    }
}
