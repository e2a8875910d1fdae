/*
 * Edits a nullable int: text from the box is parsed with the editor culture, checked against
 * Minimum and Maximum, and written back as culture-formatted text. A parse failure rebuilds the
 * text box binding and keeps the current Value. The class supplies the int parsing, range rules
 * and formatting to the shared NumericEditor logic.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;

namespace Valvabex.UI.Controls
{
    public class IntegerEditor : NumericEditor<int?>
    {
        static IntegerEditor()
        {
            FrameworkElement.DefaultStyleKeyProperty.OverrideMetadata(typeof(IntegerEditor), new FrameworkPropertyMetadata(typeof(IntegerEditor)));

            // The full int range is the default, so an editor with no limits set accepts any int
            // the parser can read.
            MaximumProperty.OverrideMetadata(typeof(IntegerEditor), new FrameworkPropertyMetadata(int.MaxValue));
            MinimumProperty.OverrideMetadata(typeof(IntegerEditor), new FrameworkPropertyMetadata(int.MinValue));
        }

        public IntegerEditor()
        {
        }

        protected override int? CoerceValue(int? value)
        {
            // Out-of-range input falls back to LastValue instead of being clamped: with Maximum
            // 100, typing 150 brings back the previous value. A null value compares false on both
            // sides, so it passes through unchanged.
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

        protected override int? ConvertTextToValue(string text)
        {
            int? result = default(int?);

            if (string.IsNullOrEmpty(text))
            {
                return result;
            }

            try
            {
                result = ParseInt(text, this.CultureInfo);
                result = this.CoerceValue(result);
            }
            catch
            {
                // Reached when ParseInt throws, for example on "12a" or on a number too large for
                // int. The TextBox binding is dropped while Text is reset from Value. It is then
                // rebuilt as a two-way binding that updates on PropertyChanged, so each keystroke
                // reaches Text again.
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

            return Value.Value.ToString(this.CultureInfo);
        }

        protected override void ValidateValue(int? value)
        {
            // Unlike CoerceValue, this clamps to the limit: 150 with Maximum 100 becomes 100.
            if (value < Minimum)
            {
                Value = Minimum;
                return;
            }

            if (value > Maximum)
            {
                Value = Maximum;
            }
        }

        protected override NumericType GetNumericType()
        {
            return NumericType.Integer;
        }
    }
}
