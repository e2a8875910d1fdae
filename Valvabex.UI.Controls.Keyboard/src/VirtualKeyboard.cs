/*
 * A WPF control that edits one string through key commands. Each KeyCommand carries its key text
 * as parameter, and PressKey either appends it, within MaxLength, or removes the last character
 * for "Back". Text binds two-way by default, so every key press flows straight to the bound
 * source. The attached disabled flag is inherited down the element tree; NumericEditor reads it
 * before it opens the keypad.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Valvabex.UI.Controls
{
    /// <summary>
    /// On-screen keyboard: a key pressed appends its text to Text, "Back" removes the last
    /// character. The attached IsVirtualKeyboardDisabled turns the keyboard off for an element.
    /// </summary>
    public class VirtualKeyboard : Control
    {
        public static readonly RoutedCommand KeyCommand = new RoutedCommand("Key", typeof(VirtualKeyboard));

        public static readonly DependencyProperty TextProperty =
            DependencyProperty.Register("Text", typeof(string), typeof(VirtualKeyboard),
            new FrameworkPropertyMetadata(string.Empty, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));

        public static readonly DependencyProperty KeysProperty =
            DependencyProperty.Register("Keys", typeof(string[]), typeof(VirtualKeyboard), new PropertyMetadata(null));

        public static readonly DependencyProperty MaxLengthProperty =
            DependencyProperty.Register("MaxLength", typeof(int), typeof(VirtualKeyboard), new PropertyMetadata(0));

        public static readonly DependencyProperty IsVirtualKeyboardDisabledProperty =
            DependencyProperty.RegisterAttached("IsVirtualKeyboardDisabled", typeof(bool), typeof(VirtualKeyboard),
            new FrameworkPropertyMetadata(false, FrameworkPropertyMetadataOptions.Inherits));

        static VirtualKeyboard()
        {
            // Points the control at the default style keyed by its own type; without this it would
            // get Control's style and no template.
            DefaultStyleKeyProperty.OverrideMetadata(typeof(VirtualKeyboard), new FrameworkPropertyMetadata(typeof(VirtualKeyboard)));
        }

        public VirtualKeyboard()
        {
            // Key commands raised inside the template route up to this control. A parameter that
            // is not a string arrives as null, and PressKey ignores it.
            CommandBindings.Add(new CommandBinding(KeyCommand, (s, e) => PressKey(e.Parameter as string)));
        }

        public string Text
        {
            get { return (string)GetValue(TextProperty); }
            set { SetValue(TextProperty, value); }
        }

        public string[] Keys
        {
            get { return (string[])GetValue(KeysProperty); }
            set { SetValue(KeysProperty, value); }
        }

        /// <summary>
        /// Longest text the keys may build; 0 means no limit.
        /// </summary>
        public int MaxLength
        {
            get { return (int)GetValue(MaxLengthProperty); }
            set { SetValue(MaxLengthProperty, value); }
        }

        public static bool GetIsVirtualKeyboardDisabled(DependencyObject element)
        {
            return (bool)element.GetValue(IsVirtualKeyboardDisabledProperty);
        }

        public static void SetIsVirtualKeyboardDisabled(DependencyObject element, bool value)
        {
            element.SetValue(IsVirtualKeyboardDisabledProperty, value);
        }

        public void PressKey(string key)
        {
            // A null Text is treated as empty, so the first key builds on "".
            var text = Text ?? string.Empty;
            // The labels "Back" and "Space" are reserved, so neither can be typed as literal text.
            // "Back" on empty text leaves the text empty.
            if (key == "Back")
                Text = text.Length > 0 ? text.Substring(0, text.Length - 1) : text;
            else if (key == "Space")
                Text = AppendLimited(text, " ");
            else if (!string.IsNullOrEmpty(key))
                Text = AppendLimited(text, key);
        }

        private string AppendLimited(string text, string key)
        {
            // The whole key is refused rather than cut. Example: with MaxLength 3, text "12" and
            // key "34", 2 + 2 > 3, so the text stays "12".
            return MaxLength > 0 && text.Length + key.Length > MaxLength ? text : text + key;
        }
    }
}
