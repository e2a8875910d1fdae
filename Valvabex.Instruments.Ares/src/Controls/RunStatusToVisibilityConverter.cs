using System;
using System.Windows;
using System.Windows.Data;
using Valvabex.Instruments.Ares.ViewModels;

namespace Valvabex.Instruments.Ares.Controls
{
    ///<summary>
    /// Implements a visibility converter that provides appropriate visibility
    /// from the source RunStatus property.
    ///</summary>
    public class RunStatusToVisibilityConverter : IValueConverter
    {
        ///<summary>
        /// Gets or sets enable/disable visibility on Aborted status.
        ///</summary>
        public bool IsVisibleOnAborted { get; set; }

        ///<summary>
        /// Gets or sets enable/disable visibility on Completed status.
        ///</summary>
        public bool IsVisibleOnCompleted { get; set; }

        ///<summary>
        /// Gets or sets enable/disable visibility on Running status.
        ///</summary>
        public bool IsVisibleWhenRunning { get; set; }

        /// <summary>
        /// Implements the convert function of the converter.
        /// </summary>
        /// <param name="value">The value provided, and it is expected
        /// to be RunStatus.</param>
        /// <param name="targetType">Type of the provided value.</param>
        /// <param name="parameter">Converter parameters.</param>
        /// <param name="culture">Culture information.</param>
        /// <returns>(1) collapsed visibility always for Not Started status,
        /// (2) running visibility (collapsed, by default) on Running status,
        /// (3) aborted visibility (collapsed, by default) on Aborted status, and
        /// (4) completed visibility (collapsed, by default) on Completed status.</returns>
        public object Convert(object value, Type targetType, object parameter, 
            System.Globalization.CultureInfo culture)
        {
            // A value that is not a RunStatus, including null, is passed back unchanged instead of
            // being turned into a Visibility.
            if (value is RunStatus)
            {
                switch ((RunStatus)value)
                {
                    case RunStatus.NotStarted:
                        // NotStarted is always collapsed, whatever the flags say. The other
                        // statuses show only when their flag is set, and all flags default to
                        // false.
                        return Visibility.Collapsed;

                    case RunStatus.Running:
                        return IsVisibleWhenRunning ? Visibility.Visible : Visibility.Collapsed;

                    case RunStatus.Aborted:
                        return IsVisibleOnAborted ? Visibility.Visible : Visibility.Collapsed;

                    case RunStatus.Complete:
                        return IsVisibleOnCompleted ? Visibility.Visible : Visibility.Collapsed;
                }
            }

            // This also covers a RunStatus value outside the defined members, which is returned as
            // the raw enum value.
            return value;
        }

        /// <summary>
        /// Convert back is not supported.
        /// </summary>
        /// <param name="value">value</param>
        /// <param name="targetType">targetType</param>
        /// <param name="parameter">parameter </param>
        /// <param name="culture">culture</param>
        /// <returns>n/a</returns>
        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // The converter is one-way, so bindings that use it must not be TwoWay.
            throw new NotSupportedException();
        }
    }
}
