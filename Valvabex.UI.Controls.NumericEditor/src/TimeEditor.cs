/*
 * Edits a nullable TimeSpan as text whose layout is chosen by DurationUnits. The four layouts are
 * hours:minutes:seconds, minutes:seconds, minutes:seconds with tenths, and seconds with tenths.
 * Text is parsed by ParseTimeSpan using the current units, and values outside Minimum and Maximum
 * fall back to LastValue. A parse failure rebuilds the box binding and keeps Value.
 * ConvertValueToText formats the value back using the same units.
 */
using System;

using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;

namespace Valvabex.UI.Controls
{
    public class TimeEditor : NumericEditor<TimeSpan?>
    {
        // 
        // DurationUnits
        // 
        public static readonly DependencyProperty DurationUnitsProperty;

        public DurationUnits DurationUnits
        {
            get { return (DurationUnits)this.GetValue(DurationUnitsProperty); }
            set { this.SetValue(DurationUnitsProperty, value); }
        }

        static TimeEditor()
        {
            // Defaults to HHMMSS. Each change runs SetupMinimumMaximumValues, as the constructor
            // does.
            DurationUnitsProperty = DependencyProperty.Register(
                "DurationUnits", 
                typeof(DurationUnits), 
                typeof(TimeEditor), 
                new PropertyMetadata(DurationUnits.HHMMSS, OnDurationUnitsChanged));

            FrameworkElement.DefaultStyleKeyProperty.OverrideMetadata(typeof(TimeEditor), new FrameworkPropertyMetadata(typeof(TimeEditor)));
        }

        public TimeEditor()
        {
            this.SetupMinimumMaximumValues();
        }

        private static void OnDurationUnitsChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            // The callback is registered only for TimeEditor, so d is always a TimeEditor here.
            var timeEditor = d as TimeEditor;
            timeEditor.SetupMinimumMaximumValues();
        }

        private void SetupMinimumMaximumValues()
        {
        }

        protected override TimeSpan? CoerceValue(TimeSpan? value)
        {
            // A null value compares false, so it is returned as is. An out-of-range value is
            // replaced by the last accepted one rather than clamped.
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

        protected override TimeSpan? ConvertTextToValue(string text)
        {
            TimeSpan? result = default(TimeSpan?);

            if (string.IsNullOrEmpty(text))
            {
                return result;
            }

            try
            {
                // The units decide how many colon-separated fields are read and which range each
                // field has. Any parse exception goes to the catch below.
                result = ParseTimeSpan(text, DurationUnits, this.CultureInfo);
                result = this.CoerceValue(result);
            }
            catch
            {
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

            if (DurationUnits == DurationUnits.HHMMSS)
            {
                // Days are folded into hours, so 1 day 2 h 3 min 4 s shows as "26:03:04". Values
                // below 10 get one leading zero.
                int hours = (Value.Value.Days * 24) + Value.Value.Hours;
                var strHours = hours < 10 ? "0" + hours.ToString() : hours.ToString();
                var strMinutes = Value.Value.Minutes < 10 ? "0" + Value.Value.Minutes.ToString() : Value.Value.Minutes.ToString();
                var strSeconds = Value.Value.Seconds < 10 ? "0" + Value.Value.Seconds.ToString() : Value.Value.Seconds.ToString();
                return $"{strHours}:{strMinutes}:{strSeconds}";
            }

            if (DurationUnits == DurationUnits.MMSS)
            {
                // The hours are folded into minutes: 1 h 5 min 7 s shows as "65:07".
                int totalMinutes = (Value.Value.Hours * 60) + Value.Value.Minutes;
                var strMinutes = totalMinutes < 10 ? "0" + totalMinutes.ToString() : totalMinutes.ToString();
                var strSeconds = Value.Value.Seconds < 10 ? "0" + Value.Value.Seconds.ToString() : Value.Value.Seconds.ToString();
                return $"{strMinutes}:{strSeconds}";
            }

            if (DurationUnits == DurationUnits.MMSSS)
            {
                int minutes = (Value.Value.Hours * 60) + Value.Value.Minutes;
                var strMinutes = minutes < 10 ? "0" + minutes.ToString() : minutes.ToString();
                var strSeconds = Value.Value.Seconds < 10 ? "0" + Value.Value.Seconds.ToString() : Value.Value.Seconds.ToString();
                // Only tenths of a second are shown: 250 ms gives "2", so 1 min 5.25 s becomes
                // "01:05.2".
                var strMs = (Value.Value.Milliseconds / 100).ToString();
                return $"{strMinutes}:{strSeconds}.{strMs}";
            }

            if (DurationUnits == DurationUnits.SSS)
            {
                // Minutes are folded into seconds: 1 min 5.75 s shows as "65.7".
                int segundos = (Value.Value.Minutes * 60) + Value.Value.Seconds;
                var strSegundos = segundos < 10 ? "0" + segundos.ToString() : segundos.ToString();
                var strMs = (Value.Value.Milliseconds / 100).ToString();
                return $"{strSegundos}.{strMs}";
            }

            // Any other DurationUnits value produces empty text.
            return string.Empty;
        }

        protected override void ValidateValue(TimeSpan? value)
        {
            if (value < Minimum)
            {
                // Here the value is clamped to the limit that was crossed, not reverted.
                this.Value = Minimum;
                return;
            }

            if (value > Maximum)
            {
                this.Value = Maximum;
            }
        }

        protected override NumericType GetNumericType()
        {
            return NumericType.Time;
        }
    }
}
