/*
 * Wraps the WPF BooleanToVisibilityConverter, which yields Visible only for true, then optionally
 * inverts that result and replaces every non-visible outcome with the configurable
 * NotVisibleValue.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace Valvabex.UI.Controls
{
    /// <summary>
    /// This converter adapts any data type to Visibility depending on the value
    /// </summary>
    [ValueConversion(typeof(bool), typeof(Visibility))]
    public class BoolToVisibilityConverter : IValueConverter
    {
        private System.Windows.Controls.BooleanToVisibilityConverter _converter =
            new System.Windows.Controls.BooleanToVisibilityConverter();

        public BoolToVisibilityConverter()
       
{
            NotVisibleValue = Visibility.Collapsed;
        }

        /// <summary>
        /// the value to be returned when the value is not visible. Default: Collapsed
        /// </summary>
        public Visibility NotVisibleValue { get; set; }

        #region IValueConverter Members

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // The wrapped converter returns Visible for true and Collapsed for anything else, so
            // the later steps only ever see those two states.
            var result = (Visibility)_converter.Convert(value, targetType, parameter, culture);
            bool invertVisibility = false;
            
            // A parameter that parses as a bool, such as "True", inverts the result. TryParse
            // leaves false for any other text, so "Reverse" is handled only by the next check and
            // the two inversions never both apply.
            if(parameter != null)
                bool.TryParse(parameter.ToString(), out invertVisibility);

            if(invertVisibility)
                result = result == System.Windows.Visibility.Visible ? Visibility.Collapsed : Visibility.Visible;

            if (parameter != null && parameter.ToString().Equals("Reverse"))
            {
                if (result == System.Windows.Visibility.Visible)
                    result = Visibility.Collapsed;
                else
                    result = Visibility.Visible;
            }
 
            // return converted visibility
            return (result == Visibility.Visible) ? Visibility.Visible : NotVisibleValue;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Only Visible converts back to true, so a NotVisibleValue of Hidden still reads as
            // false. A parameter that parses as true then flips the result.
            var result = (bool)_converter.ConvertBack(value, targetType, parameter, culture);
            bool invertVisibility = false;
            if (parameter != null)
                bool.TryParse(parameter.ToString(), out invertVisibility);
            if (invertVisibility)
                result = !result;
            return result;
        }

        #endregion
    }
}
