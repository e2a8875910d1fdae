using System;

using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;

namespace Valvabex.UI.Controls
{
    /// <summary>
    /// Editor for a nullable double with limit checks, optional scientific notation and a pop-up
    /// numeric keypad.
    /// </summary>
    public class DoubleEditor : NumericEditor<double?>
    {
        public static readonly DependencyProperty AllowsScientificNotationProperty;

        public bool AllowsScientificNotation
        {
            get { return (bool)this.GetValue(AllowsScientificNotationProperty); }
            set { this.SetValue(AllowsScientificNotationProperty, value); }
        }

        static DoubleEditor()
        {
            AllowsScientificNotationProperty = DependencyProperty.Register("AllowsScientificNotation", typeof(bool), typeof(DoubleEditor), new PropertyMetadata());
            FrameworkElement.DefaultStyleKeyProperty.OverrideMetadata(typeof(DoubleEditor), new FrameworkPropertyMetadata(typeof(DoubleEditor)));

            // Limits default to the full double range, so without set limits no entry is rejected
            // for range.
            MaximumProperty.OverrideMetadata(typeof(DoubleEditor), new FrameworkPropertyMetadata(double.MaxValue));
            MinimumProperty.OverrideMetadata(typeof(DoubleEditor), new FrameworkPropertyMetadata(double.MinValue));
        }

        public DoubleEditor()
        {
        }

        /// <summary>
        /// Out-of-range input keeps LastValue rather than clamping to the limit.
        /// </summary>
        protected override double? CoerceValue(double? value)
        {
            if (value < Minimum)
            {
                return LastValue;
            }

            if (value > Maximum)
            {
                return LastValue;
            }

            return value;
        }

        protected override double? ConvertTextToValue(string text)
        {
            double? result = default(double?);

            if (string.IsNullOrEmpty(text))
            {
                return result;
            }

            try
            {
                result = ParseDouble(text, this.CultureInfo);
                result = this.CoerceValue(result);
            }
            catch
            {
                // The Text binding is dropped while the last good value is written back, so the
                // rollback text is not parsed again, then restored with PropertyChanged updates.
                BindingOperations.ClearBinding(TextBoxPresenter, TextBox.TextProperty);
                this.Text = this.ConvertValueToText();

                var bining = new System.Windows.Data.Binding("Text");
                bining.Source = this;
                bining.Mode = System.Windows.Data.BindingMode.TwoWay;
                bining.UpdateSourceTrigger = System.Windows.Data.UpdateSourceTrigger.PropertyChanged;
                BindingOperations.SetBinding(TextBoxPresenter, TextBox.TextProperty, bining);

                return Value;
            }

            return result;
        }

        protected override string ConvertValueToText()
        {
            if (!Value.HasValue)
            {
                return string.Empty;
            }

            // Uses StringFormat with the editor culture, so the separator matches the one used
            // when parsing.
            return Value.Value.ToString(StringFormat, this.CultureInfo);
        }

        /// <summary>
        /// Clamps to the nearest limit, checking Minimum first.
        /// </summary>
        protected override void ValidateValue(double? value)
        {
            if (value < Minimum)
            {
                this.Value = Minimum;
                return;
            }

            if (value > Maximum)
            {
                this.Value = Maximum;
            }
        }

        protected override void OnTextChanged(string oldValue, string newValue)
        {
            // When empty values are not allowed, clearing the box restores the old text.
            if (string.IsNullOrEmpty(newValue) && !AllowsEmptyValue)
            {
                newValue = oldValue;
            }

            if (!string.IsNullOrEmpty(oldValue) && !string.IsNullOrEmpty(newValue))
            {
                // Only a single character appended at the end is considered for skipping the
                // text-to-value sync.
                if (newValue.Length == oldValue.Length + 1 && oldValue == newValue.Substring(0, oldValue.Length))
                {
                    // if (' and .') is the last typed character, we don't want it to go through the 'lost focus
                    // like' process. we just want to make sure that the decimal separator is added to the text in
                    // the textbox (so as to be able to type 2096. or 6.10234) without resetting the value.
                    // else if '0' is the last typed character, we want to make sure that typing 99230.001234 works
                    // in the textbox, without resetting the value after each keyboard hit. earlier code prevented
                    // the user from typing a double decimal separator (such as "23.485.4") - since text would get
                    // reset to value --- but we won't limit the user in that way.
                    if (!oldValue.Contains(DecimalSeparator.ToString()) && (newValue[newValue.Length - 1] == DecimalSeparator))
                    {
                        return;
                    }

                    // A trailing zero after the separator, as in "0.10", would vanish if parsed
                    // and reformatted, so the sync is skipped while typing it.
                    if ((newValue[newValue.Length - 1] == '0') && (oldValue == newValue.Substring(0, oldValue.Length)))
                    {
                        // should be able to type 0.123
                        if (oldValue.Contains(DecimalSeparator.ToString()))
                        {
                            return;
                        }
                    }
                }
            }

            // Any other edit is parsed at once and may reset the text to the accepted value.
            SyncTextAndValueProperties(NumericEditor<double?>.TextProperty, newValue);
        }

        protected override NumericType GetNumericType()
        {
            return NumericType.Double;
        }

        /// <summary>
        /// Does nothing when the virtual keyboard is disabled for this control.
        /// </summary>
        protected override void OpenKeyboard(object parameter)
        {
            if (VirtualKeyboard.GetIsVirtualKeyboardDisabled(this))
            {
                return;
            }

            // The parameter is expected to be a KbdTextBox; the text is replaced only when the
            // dialog returns true.
            KbdTextBox textBox = parameter as KbdTextBox;
            var kbdService = new NumericKbdDialogService();
            kbdService.Show((textBox as TextBox).Text, textBox.PropertyName, kbdDialogResult =>
            {
                if (kbdDialogResult.Result.HasValue && kbdDialogResult.Result.Value == true)
                {
                    (textBox as TextBox).Text = kbdService.Text;
                }
            }, this.GetNumericType(), this.AllowsNegativeValue, this.AllowsScientificNotation);
        }
    }
}
