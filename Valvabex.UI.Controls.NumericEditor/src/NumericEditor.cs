/*
 * Generic WPF base for numeric text editors, keeping a string Text and a typed Value in step.
 * Changes to either property, and changes of format or culture, all go through
 * SyncTextAndValueProperties, whose _isSyncing flag stops the write-back from bouncing between the
 * two. Subclasses supply the text and value conversions, validation and the NumericType that
 * shapes the keypad. OnApplyTemplate binds the template's text box to Text with per-keystroke
 * updates, so every keystroke is converted at once. Losing focus validates the current Value.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using Valvabex.UI.ViewModels;

namespace Valvabex.UI.Controls
{
    /// <summary>
    /// Base of the numeric editors: a text box (PART_TextBox in the template) whose Text is kept
    /// in step with a typed Value. Typing converts the text through ConvertTextToValue, a new
    /// Value is written back as text through ConvertValueToText, and leaving the box clamps the
    /// value through ValidateValue. A touch on the box opens the numeric keypad (OpenKeyboard).
    /// </summary>
    public abstract class NumericEditor<T> : Control
    {
        public static readonly DependencyProperty ValueProperty =
            DependencyProperty.Register("Value", typeof(T), typeof(NumericEditor<T>),
            new FrameworkPropertyMetadata(default(T), FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, OnValueChanged));

        public static readonly DependencyProperty TextProperty =
            DependencyProperty.Register("Text", typeof(string), typeof(NumericEditor<T>),
            new FrameworkPropertyMetadata(string.Empty, OnTextChanged));

        /// <summary>
        /// Minimum and Maximum default to default(T), which is 0 for numbers; this class only
        /// stores them.
        /// </summary>
        public static readonly DependencyProperty MinimumProperty =
            DependencyProperty.Register("Minimum", typeof(T), typeof(NumericEditor<T>), new FrameworkPropertyMetadata(default(T)));

        public static readonly DependencyProperty MaximumProperty =
            DependencyProperty.Register("Maximum", typeof(T), typeof(NumericEditor<T>), new FrameworkPropertyMetadata(default(T)));

        public static readonly DependencyProperty StringFormatProperty =
            DependencyProperty.Register("StringFormat", typeof(string), typeof(NumericEditor<T>), new PropertyMetadata(null, OnFormatChanged));

        /// <summary>
        /// The default culture is read once, when the type registers the property, and every editor
        /// shares it. A later change of CurrentCulture does not reach editors that keep the
        /// default.
        /// </summary>
        public static readonly DependencyProperty CultureInfoProperty =
            DependencyProperty.Register("CultureInfo", typeof(CultureInfo), typeof(NumericEditor<T>), new PropertyMetadata(CultureInfo.CurrentCulture, OnFormatChanged));

        public static readonly DependencyProperty AllowsEmptyValueProperty =
            DependencyProperty.Register("AllowsEmptyValue", typeof(bool), typeof(NumericEditor<T>), new PropertyMetadata(true));

        public static readonly DependencyProperty AllowsNegativeValueProperty =
            DependencyProperty.Register("AllowsNegativeValue", typeof(bool), typeof(NumericEditor<T>), new PropertyMetadata(true));

        /// <summary>
        /// True while one property is being written from the other; it makes the nested change
        /// notification return at once.
        /// </summary>
        private bool _isSyncing;
        private ICommand _openKeyboardCommand;

        public T Value
        {
            get { return (T)GetValue(ValueProperty); }
            set { SetValue(ValueProperty, value); }
        }

        public string Text
        {
            get { return (string)GetValue(TextProperty); }
            set { SetValue(TextProperty, value); }
        }

        public T Minimum
        {
            get { return (T)GetValue(MinimumProperty); }
            set { SetValue(MinimumProperty, value); }
        }

        public T Maximum
        {
            get { return (T)GetValue(MaximumProperty); }
            set { SetValue(MaximumProperty, value); }
        }

        public string StringFormat
        {
            get { return (string)GetValue(StringFormatProperty); }
            set { SetValue(StringFormatProperty, value); }
        }

        public CultureInfo CultureInfo
        {
            get { return (CultureInfo)GetValue(CultureInfoProperty); }
            set { SetValue(CultureInfoProperty, value); }
        }

        public bool AllowsEmptyValue
        {
            get { return (bool)GetValue(AllowsEmptyValueProperty); }
            set { SetValue(AllowsEmptyValueProperty, value); }
        }

        public bool AllowsNegativeValue
        {
            get { return (bool)GetValue(AllowsNegativeValueProperty); }
            set { SetValue(AllowsNegativeValueProperty, value); }
        }

        /// <summary>
        /// The last value accepted; out-of-range input falls back to it.
        /// </summary>
        public T LastValue { get; protected set; }

        public char DecimalSeparator
        {
            // Only the first character of the separator string is returned. A null CultureInfo
            // falls back to the current culture.
            get { return (CultureInfo ?? CultureInfo.CurrentCulture).NumberFormat.NumberDecimalSeparator[0]; }
        }

        /// <summary>
        /// The template's text box (PART_TextBox).
        /// </summary>
        protected TextBox TextBoxPresenter { get; private set; }

        /// <summary>
        /// Runs OpenKeyboard with the touched text box as parameter.
        /// </summary>
        public ICommand OpenKeyboardCommand
        {
            get
            {
                // Created on first use and cached, so the text box and any other caller share the
                // same command instance.
                if (_openKeyboardCommand == null)
                    _openKeyboardCommand = new RelayCommand(p => OpenKeyboard(p));
                return _openKeyboardCommand;
            }
        }

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            TextBoxPresenter = GetTemplateChild("PART_TextBox") as TextBox;
            // Without a PART_TextBox no binding is made, and the editor can then change only
            // through Value.
            if (TextBoxPresenter == null)
                return;
            var binding = new Binding("Text");
            binding.Source = this;
            binding.Mode = BindingMode.TwoWay;
            // Each keystroke writes Text, which runs OnTextChanged and then ConvertTextToValue.
            // Partial input such as "-" or "1." therefore reaches the converter.
            binding.UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged;
            BindingOperations.SetBinding(TextBoxPresenter, TextBox.TextProperty, binding);
            // Only a KbdTextBox gets the touch command; a plain TextBox in the template opens no
            // keypad.
            var kbdTextBox = TextBoxPresenter as KbdTextBox;
            if (kbdTextBox != null)
            {
                kbdTextBox.Command = OpenKeyboardCommand;
                // The box passes itself, so that OpenKeyboard can read its Text and PropertyName
                // and write the result back.
                kbdTextBox.CommandParameter = kbdTextBox;
            }
        }

        protected override void OnLostKeyboardFocus(KeyboardFocusChangedEventArgs e)
        {
            base.OnLostKeyboardFocus(e);
            // Focus moving between elements inside the editor does not validate; validation runs
            // only once focus has left the whole editor.
            if (!IsKeyboardFocusWithin)
                ValidateValue(Value);
        }

        protected abstract T CoerceValue(T value);

        protected abstract T ConvertTextToValue(string text);

        /// <summary>
        /// Takes no argument, so an implementation must read the current Value to produce its text.
        /// </summary>
        protected abstract string ConvertValueToText();

        protected abstract void ValidateValue(T value);

        protected abstract NumericType GetNumericType();

        /// <summary>
        /// Called when Text changes; by default the new text is converted to Value at once.
        /// </summary>
        protected virtual void OnTextChanged(string oldValue, string newValue)
        {
            // An override that does not call this leaves Value unchanged while typing.
            SyncTextAndValueProperties(TextProperty, newValue);
        }

        /// <summary>
        /// Opens the numeric keypad for the touched KbdTextBox; on OK its text is replaced.
        /// </summary>
        protected virtual void OpenKeyboard(object parameter)
        {
            // The flag is inherited, so setting it on any ancestor turns the keypad off for this
            // editor.
            if (VirtualKeyboard.GetIsVirtualKeyboardDisabled(this))
                return;
            var textBox = parameter as KbdTextBox;
            if (textBox == null)
                return;
            var kbdService = new NumericKbdDialogService();
            // Only a true result copies the keypad text into the box, which through the binding
            // updates Text and then Value. Scientific notation is never offered here.
            kbdService.Show(textBox.Text, textBox.PropertyName, kbdDialogResult =>
            {
                if (kbdDialogResult.Result == true)
                    textBox.Text = kbdService.Text;
            }, GetNumericType(), AllowsNegativeValue, false);
        }

        /// <summary>
        /// Brings the other property in step with the one that changed: new text is converted to
        /// Value, a new Value is written as text. Changes made while syncing are not synced again.
        /// </summary>
        protected void SyncTextAndValueProperties(DependencyProperty changedProperty, object newValue)
        {
            // Trace: typing sets Text, which sets Value here; Value's callback calls this method
            // again and returns at this check. As a result, the text being typed is not
            // reformatted while the user types.
            if (_isSyncing)
                return;
            _isSyncing = true;
            try
            {
                if (changedProperty == TextProperty)
                    Value = ConvertTextToValue(newValue as string);
                else
                    Text = ConvertValueToText();
            }
            finally
            {
                // Runs even when a conversion throws: the exception still propagates, but later
                // changes keep syncing.
                _isSyncing = false;
            }
        }

        public static double ParseDouble(string text, CultureInfo cultureInfo)
        {
            // Float accepts surrounding white space, a leading sign, the decimal separator and an
            // exponent, but no thousands separators. For example, "1e3" gives 1000, and "1,5"
            // gives 1.5 under a culture that uses a comma. Empty or malformed text throws
            // FormatException.
            return double.Parse(text, NumberStyles.Float, cultureInfo ?? CultureInfo.CurrentCulture);
        }

        public static int ParseInt(string text, CultureInfo cultureInfo)
        {
            // Integer accepts only white space and a leading sign, so "1.0" throws
            // FormatException.
            return int.Parse(text, NumberStyles.Integer, cultureInfo ?? CultureInfo.CurrentCulture);
        }

        public static TimeSpan ParseTimeSpan(string text, DurationUnits durationUnits, CultureInfo cultureInfo)
        {
            return new TimeSpanParser().Parse(text, durationUnits);
        }

        private static void OnValueChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var editor = (NumericEditor<T>)d;
            // Records every new Value, including values converted from text, before the text is
            // rewritten.
            editor.LastValue = (T)e.NewValue;
            editor.SyncTextAndValueProperties(ValueProperty, e.NewValue);
        }

        private static void OnTextChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((NumericEditor<T>)d).OnTextChanged(e.OldValue as string, e.NewValue as string);
        }

        private static void OnFormatChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var editor = (NumericEditor<T>)d;
            // Passing ValueProperty re-renders Text from the current Value under the new format or
            // culture.
            editor.SyncTextAndValueProperties(ValueProperty, editor.Value);
        }
    }
}
