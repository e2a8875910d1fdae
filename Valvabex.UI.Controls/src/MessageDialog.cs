/*
 * A modal message box built as a window, with dependency properties for the icon, the button set,
 * four button captions, a help button and its command, a header style and the chosen result. The
 * static Show method fills these in, opens the dialog and returns the result. Show sets every
 * property before ShowDialog, which blocks until the window closes, and only then reads
 * MessageBoxResult, so whatever sets that property must do so before the close. Several properties
 * register change callbacks with empty bodies, so a change takes effect only through whatever
 * reads the property.
 */
using System.Windows;
using System.Windows.Input;

namespace Valvabex.UI.Controls
{
    /// <summary>
    /// Every setting is a dependency property so a style or template can bind to it; the static
    /// constructor registers all of them once per type, before any instance exists.
    /// </summary>
    public class MessageDialog : DialogWindowBase
    {
        #region DependencyProperty

        /// <summary>
        /// All of these identifiers are assigned only in the static constructor and then passed to
        /// GetValue and SetValue by the wrappers below.
        /// </summary>
        public static readonly DependencyProperty DialogWindowHeaderStyleProperty;
        /// <summary>
        /// No default value is given at registration, so WPF uses the enum's default,
        /// Visibility.Visible, until something sets it.
        /// </summary>
        public static readonly DependencyProperty HelpButtonVisibilityProperty;
        public static readonly DependencyProperty HelpCommandProperty;
        public static readonly DependencyProperty MessageBoxImageProperty;
        public static readonly DependencyProperty MessageBoxButtonProperty;
        /// <summary>
        /// No default value is given, so an unset result reads as MessageBoxResult.None.
        /// </summary>
        public static readonly DependencyProperty MessageBoxResultProperty;
        /// <summary>
        /// The four caption properties register no default, so each reads as null until a style,
        /// binding or Show sets it.
        /// </summary>
        public static readonly DependencyProperty OkButtonTextProperty;
        public static readonly DependencyProperty CancelButtonTextProperty;
        public static readonly DependencyProperty YesButtonTextProperty;
        public static readonly DependencyProperty NoButtonTextProperty;
        /// <summary>
        /// Nothing in this class sets this command, so it only has a value if a style, binding or
        /// caller supplies one.
        /// </summary>
        public static readonly DependencyProperty MessageButtonButtonCommandProperty;

        /// <summary>
        /// Registration must finish before any instance reads a property, which the static
        /// constructor guarantees by running once before first use of the type.
        /// </summary>
        static MessageDialog()
        {
            DialogWindowHeaderStyleProperty = DependencyProperty.Register(
                "DialogWindowHeaderStyle",
                typeof (Style),
                typeof (MessageDialog),
                new FrameworkPropertyMetadata(OnDialogWindowHeaderStyleChanged));

            HelpButtonVisibilityProperty = DependencyProperty.Register(
                "HelpButtonVisibility",
                typeof (Visibility),
                typeof (MessageDialog),
                new PropertyMetadata(OnHelpButtonVisibilityChanged));

            HelpCommandProperty = DependencyProperty.Register(
                "HelpCommand",
                typeof (ICommand),
                typeof (MessageDialog),
                new PropertyMetadata(OnHelpCommandChanged));

            // The icon property has no change callback; an unset icon reads as
            // MessageBoxImage.None.
            MessageBoxImageProperty = DependencyProperty.Register(
                "MessageBoxImage",
                typeof (MessageBoxImage),
                typeof (MessageDialog),
                new PropertyMetadata());

            // A dialog created without Show and never given a button set reads
            // MessageBoxButton.OK, the enum's default.
            MessageBoxButtonProperty = DependencyProperty.Register(
                "MessageBoxButton",
                typeof (MessageBoxButton),
                typeof (MessageDialog),
                new PropertyMetadata(OnMessageBoxButtonChanged));

            MessageBoxResultProperty = DependencyProperty.Register(
                "MessageBoxResult",
                typeof (MessageBoxResult),
                typeof (MessageDialog),
                new PropertyMetadata(OnMessageBoxResultChanged));

            OkButtonTextProperty = DependencyProperty.Register(
                "OkButtonText",
                typeof (string),
                typeof (MessageDialog),
                new PropertyMetadata());

            CancelButtonTextProperty = DependencyProperty.Register(
                "CancelButtonText",
                typeof (string),
                typeof (MessageDialog),
                new PropertyMetadata());

            YesButtonTextProperty = DependencyProperty.Register(
                "YesButtonText",
                typeof (string),
                typeof (MessageDialog),
                new PropertyMetadata());

            NoButtonTextProperty = DependencyProperty.Register(
                "NoButtonText",
                typeof (string),
                typeof (MessageDialog),
                new PropertyMetadata());

            MessageButtonButtonCommandProperty = DependencyProperty.Register(
                "MessageButtonButtonCommand",
                typeof (ICommand),
                typeof (MessageDialog),
                new PropertyMetadata());

            // Makes WPF look up the default style keyed by MessageDialog instead of the base
            // class's, so the dialog's look comes from that style.
            DefaultStyleKeyProperty.OverrideMetadata(typeof (MessageDialog),
                new FrameworkPropertyMetadata(typeof (MessageDialog)));
        }

        #region DialogWindowHeaderStyleProperty Property Accessor

        /// <summary>
        /// Runs on each change of the header style; the body is empty, so the change itself
        /// triggers nothing here.
        /// </summary>
        private static void OnDialogWindowHeaderStyleChanged(DependencyObject target,
            DependencyPropertyChangedEventArgs e)
        {
        }

        public Style DialogWindowHeaderStyle
        {
            // GetValue returns null when no style has been set, and the cast to Style passes null
            // through.
            get { return (Style) GetValue(DialogWindowHeaderStyleProperty); }
            set { SetValue(DialogWindowHeaderStyleProperty, value); }
        }

        #endregion

        #region HelpButtonVisibilityProperty Property Accessor

        private static void OnHelpButtonVisibilityChanged(DependencyObject target,
            DependencyPropertyChangedEventArgs e)
        {
        }

        public Visibility HelpButtonVisibility
        {
            // The unboxing cast cannot meet null because the value-type property always has a
            // default.
            get { return (Visibility) GetValue(HelpButtonVisibilityProperty); }
            set { SetValue(HelpButtonVisibilityProperty, value); }
        }

        #endregion

        #region HelpCommandProperty Property Accessor

        private static void OnHelpCommandChanged(DependencyObject target,
            DependencyPropertyChangedEventArgs e)
        {
        }

        public ICommand HelpCommand
        {
            get { return (ICommand) GetValue(HelpCommandProperty); }
            set { SetValue(HelpCommandProperty, value); }
        }

        #endregion

        #region MessageBoxImageProperty Property Accessor

        public MessageBoxImage MessageBoxImage
        {
            get { return (MessageBoxImage) GetValue(MessageBoxImageProperty); }
            set { SetValue(MessageBoxImageProperty, value); }
        }

        #endregion

        #region MessageBoxButtonProperty Property Accessor

        private static void OnMessageBoxButtonChanged(DependencyObject target,
            DependencyPropertyChangedEventArgs e)
        {
        }

        public MessageBoxButton MessageBoxButton
        {
            get { return (MessageBoxButton) GetValue(MessageBoxButtonProperty); }
            set { SetValue(MessageBoxButtonProperty, value); }
        }

        #endregion

        #region MessageBoxResultProperty Property Accessor

        private static void OnMessageBoxResultChanged(DependencyObject target,
            DependencyPropertyChangedEventArgs e)
        {
        }

        public MessageBoxResult MessageBoxResult
        {
            // Read by Show after ShowDialog returns; it stays None unless something sets it while
            // the window is open.
            get { return (MessageBoxResult) GetValue(MessageBoxResultProperty); }
            set { SetValue(MessageBoxResultProperty, value); }
        }

        #endregion

        #region OkButtonTextProperty Property Accessor

        public string OkButtonText
        {
            // Returns null when unset, which is also what Show leaves in place when its caption
            // argument is null.
            get { return (string) GetValue(OkButtonTextProperty); }
            set { SetValue(OkButtonTextProperty, value); }
        }

        #endregion

        #region CancelButtonTextProperty Property Accessor

        public string CancelButtonText
        {
            get { return (string) GetValue(CancelButtonTextProperty); }
            set { SetValue(CancelButtonTextProperty, value); }
        }

        #endregion

        #region YesButtonTextProperty Property Accessor

        public string YesButtonText
        {
            get { return (string) GetValue(YesButtonTextProperty); }
            set { SetValue(YesButtonTextProperty, value); }
        }

        #endregion

        #region NoButtonTextProperty Property Accessor

        public string NoButtonText
        {
            get { return (string) GetValue(NoButtonTextProperty); }
            set { SetValue(NoButtonTextProperty, value); }
        }

        #endregion

        #region MessageButtonButtonCommandProperty Property Accessor
        public ICommand MessageButtonButtonCommand
        {
            get { return (ICommand)GetValue(MessageButtonButtonCommandProperty); }
            set { SetValue(MessageButtonButtonCommandProperty, value); }
        }

        #endregion

        #endregion

        /// <summary>
        /// Builds a new dialog, applies the arguments, shows it modally and returns the result
        /// chosen while it was open. For example, Show("Save?", "Editor", MessageBoxButton.YesNo,
        /// MessageBoxImage.Question) keeps the default Yes and No captions, and returns None if the
        /// window closes without a result being set.
        /// </summary>
        public static MessageBoxResult Show(string message, string caption, MessageBoxButton button,
            MessageBoxImage icon, Window owner = null,
            string okButtonText = null, string cancelButtonText = null, string yesButtonText = null,
            string noButtonText = null)
        {
            MessageDialog d = new MessageDialog();
            // The owner defaults to null, so a call without an owner still creates and shows the
            // dialog.
            d.Owner = owner;
            d.WindowStartupLocation = WindowStartupLocation.CenterOwner;
            d.MessageBoxButton = button;
            d.MessageBoxImage = icon;
            // The message string becomes the window's Content, so the template decides how it is
            // laid out.
            d.Content = message;
            d.Title = caption;

            // A caption is only assigned when given, because a local value would override any
            // caption the style supplies; an empty string still passes this check and replaces the
            // caption.
            if (yesButtonText != null)
            {
                d.YesButtonText = yesButtonText;
            }
            if (noButtonText != null)
            {
                d.NoButtonText = noButtonText;
            }
            if (okButtonText != null)
            {
                d.OkButtonText = okButtonText;
            }
            if (cancelButtonText != null)
            {
                d.CancelButtonText = cancelButtonText;
            }

            // The bool? that ShowDialog returns is ignored; the answer comes only from the
            // MessageBoxResult property.
            d.ShowDialog();
            return d.MessageBoxResult;
        }
    }
}
