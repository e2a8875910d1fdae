/*
 * Maps a value to an output by placing it into buckets: Range holds the limits and Values holds
 * the outputs, matched by position. MinimizingRangeConverter adds hysteresis by remembering
 * whether the last result was the first output and shifting double inputs down by Threshold while
 * it was.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Windows.Data;

namespace Valvabex.UI.Controls
{
    public class RangeConverter : IValueConverter
    {
        private List<Object> _range = new List<Object>();
        private List<Object> _values = new List<Object>();

        public List<Object> Range { get { return _range; } }
        public List<Object> Values { get { return _values; } }

        protected Object GetValue(Object value)
        {
            if (Values.Count == 0)
                return null;
            // Picks the first Range entry that is at least the value. No match, or more limits
            // than outputs, gives the last output. Example: Range 10, 20 with Values low, mid,
            // high maps 5 to low, 20 to mid and 25 to high. Entries should share the value's type,
            // because CompareTo on built-in types rejects other types.
            int index = Range.FindIndex(p => (p as IComparable).CompareTo(value) >= 0);
            if (index < 0 || index >= Values.Count)
                return Values.Last();
            return Values[index];
        }

        protected virtual Object ConvertValue(Object value, Type targetType, Object parameter, System.Globalization.CultureInfo culture)
        {
            return GetValue(value);
        }

        protected virtual Object ConvertValueBack(Object value, Type targetType, Object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException();
        }

        #region IValueConverter Members

        public Object Convert(Object value, Type targetType, Object parameter, System.Globalization.CultureInfo culture)
        {
            return ConvertValue(value, targetType, parameter, culture);
        }

        public Object ConvertBack(Object value, Type targetType, Object parameter, System.Globalization.CultureInfo culture)
        {
            return ConvertValueBack(value, targetType, parameter, culture);
        }

        #endregion
    }

    public class MinimizingRangeConverter : RangeConverter
    {
        public double Threshold { get; set; }
        public bool IsMinimized { get; protected set; }

        protected override Object ConvertValue(Object value, Type targetType, Object parameter, System.Globalization.CultureInfo culture)
        {
            Object result;
            // While minimized, a double must exceed a limit by Threshold to leave the first
            // bucket. Example: with Range 100.0 and Threshold 10, an input of 105 stays first and
            // 111 moves on, and returning needs a value at or below 100. The state lives on the
            // converter instance, so every binding sharing the instance shares it.
            if (value is double && IsMinimized)
                result = base.ConvertValue((double)value - Threshold, targetType, parameter, culture);
            else
                result = base.ConvertValue(value, targetType, parameter, culture);
            IsMinimized = result == Values.FirstOrDefault();
            return result;
        }
    }
}
