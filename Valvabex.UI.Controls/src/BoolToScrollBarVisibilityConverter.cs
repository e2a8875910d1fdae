/*
 * Maps a flag to scroll bar visibility by comparing string forms: a value whose text is "True"
 * gives Auto and anything else gives Hidden, while converting back reads anything but Hidden as
 * true.
 */
using System;
using System.Globalization;
using System.Windows.Controls;
using System.Windows.Data;

namespace Valvabex.UI.Controls
{

    [ValueConversion(typeof(bool), typeof(ScrollBarVisibility))]
    public class BoolToScrollBarVisibilityConverter : IValueConverter
    {
        #region IValueConverter Members

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return (value.ToString() == "True") ? ScrollBarVisibility.Auto : ScrollBarVisibility.Hidden;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value.ToString() != "Hidden";
        }

        #endregion
    }
}
