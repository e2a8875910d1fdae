/*
 * Turns typed text into a validated duration and opens a numeric on-screen keyboard for it,
 * following the same steps as the integer editor. Minimum and Maximum are first formatted by
 * CustomTimeSpanFormat according to DurationUnits, and those strings go into the error reports.
 * The text is then parsed, compared with its coerced value and passed to the validation service,
 * and any failure keeps the current Value. The keyboard path reuses KeyboardEditorContext and
 * NumberKbdDialogService.
 */
using System;
using System.Linq;
using System.Windows;
using Valvabex.UI.Controls;

namespace Valvabex.UI.Common
{
using ViewModels;
    /// <summary>
    /// *** WARNING ***
    /// This editor is used by both left and right systems with very different virtual keyboards:
    /// the right system **must** detect change in input in the real-time, while the left system
    /// must wait until "Enter/OK" button clicked to update the text input.
    /// 
    /// The right system's setting IsVirtualKeyboardOnReal time for the editor instance will
    /// affect the OnTextChange behavior, which will cause double value update if OnTextChange
    /// event handing function is defined for the left system.
    /// 
    /// THE OnTextChange event handler is disabled for the  v2.6.0
    /// </summary>
    public class TimeValidationEditor : TimeEditor, IInputValidator, IKeyboardPropertyEditor
    {
        public static readonly DependencyProperty KeyboardEditorContextProperty =
           DependencyProperty.Register("KeyboardEditorContext", typeof(ViewModels.IEditorContext), typeof(TimeValidationEditor), new PropertyMetadata());

        public static readonly DependencyProperty ValidationServiceProperty =
            DependencyProperty.Register("ValidationService", typeof(IEditorValidationService), typeof(TimeValidationEditor), new PropertyMetadata());
        
        public static readonly DependencyProperty PropertyLabelProperty =
            DependencyProperty.Register("PropertyLabel", typeof(string), typeof(TimeValidationEditor), new PropertyMetadata());

        protected override TimeSpan? ConvertTextToValue(string text)
        {
            // This reads the binding of Value before checking for the service; an unbound editor
            // reports the name as null.
            var valueBinding = GetBindingExpression(ValueProperty);
            string fullPropertyName = valueBinding == null ? null : valueBinding.ParentBinding.Path.Path.Split('.').Last();
            if (ValidationService != null)
            {
                // The bounds are formatted before parsing, so both error reports below carry
                // strings in the editor's DurationUnits rather than raw TimeSpan values.
                string minValue = CustomTimeSpanFormat(Minimum);
                string maxValue = CustomTimeSpanFormat(Maximum);

                // Stays null if parsing throws, so a format error reports a null input.
                TimeSpan? inputValue = null;
                try
                {
                    // DurationUnits and CultureInfo both feed the parse.
                    inputValue = ParseTimeSpan(text, DurationUnits, CultureInfo);
                }
                catch (Exception)
                {
                    ValidationService.OnInputValueError(ValidationErrorType.IncorrectFormat, fullPropertyName, this.PropertyLabel, inputValue, minValue, maxValue);
                    return Value;
                }
                // A coerced value that differs from the parsed one is reported as out of range,
                // and the old Value is kept.
                TimeSpan? coercedValue = CoerceValue(inputValue);
                if (coercedValue != inputValue)
                {
                    ValidationService.OnInputValueError(ValidationErrorType.OutOfRange, fullPropertyName, this.PropertyLabel, inputValue, minValue, maxValue);
                    return this.Value;
                }
                // A service refusal keeps the old Value, with no report sent from here.
                if (!ValidationService.Validate(fullPropertyName, this.PropertyLabel, inputValue))
                {
                    return Value;
                }
                return inputValue;
            }
            // Without a service the base TimeEditor conversion is used.
            return base.ConvertTextToValue(text);
        }
        
        protected override void OpenKeyboard(object parameter)
        {
            if (VirtualKeyboard.GetIsVirtualKeyboardDisabled(this))
                return;

            // The property name for the context is read from the command parameter as a
            // KbdTextBox.
            var kbdTextBox = parameter as KbdTextBox;

            var editorContext = KeyboardEditorContext as IExternalEditorContext;
            if (editorContext == null)
            {
                // Duration input uses the same numeric keyboard wrapper as integers, with the type
                // from GetNumericType.
                editorContext = new KeyboardEditorContext(new NumberKbdDialogService(GetNumericType()), KeyboardEditorContext);
            }

            object newValue;
            bool ok = editorContext.Edit(kbdTextBox.PropertyName, this.PropertyLabel, Text, out newValue);
            if (ok)
            {
                Text = newValue == null ? "" : newValue.ToString();
            }
        }

        /// <summary>
        /// Gets or sets the keyboard editor context associated with this editor
        /// </summary>
        public IEditorContext KeyboardEditorContext
        {
            get { return (IEditorContext)GetValue(KeyboardEditorContextProperty); }
            set { SetValue(KeyboardEditorContextProperty, value); }
        }

        /// <summary>
        /// Formats a bound for error reports according to DurationUnits.
        /// </summary>
        private string CustomTimeSpanFormat(TimeSpan? timeValue)
        {
            string tempDisplayString = "";
            switch (DurationUnits)
            {
                case DurationUnits.DefaultTimeSpan:
                    // Whole days are folded into the hour count so the text stays
                    // hours:minutes:seconds; 1 day, 2 h, 5 min and 7 s gives 26:05:07.
                    if (timeValue.Value.Days > 0)
                    {
                        string minString = timeValue.Value.Minutes.ToString();
                        string secString = timeValue.Value.Seconds.ToString();

                        int hours = timeValue.Value.Hours + (timeValue.Value.Days * 24);
                        // Minutes and seconds are padded to two digits by hand, while the hour
                        // count is not padded.
                        if (timeValue.Value.Minutes < 10)
                        {
                            minString = "0" + minString;
                        }
                        if (timeValue.Value.Seconds < 10)
                        {
                            secString = "0" + secString;
                        }

                        tempDisplayString = hours + ":" + minString + ":" + secString;
                    }
                    else
                    {
                        // Under one day TimeSpan's own text form is used, for example 02:05:07.
                        tempDisplayString = timeValue.Value.ToString();
                    }
                    break;
                case DurationUnits.MMColonSS:
                    // A DateTime built from the ticks shows only minutes and seconds, so hours
                    // drop out: 1 h 2 min 3 s shows as 02:03.
                    tempDisplayString = string.Format("{0:mm\\:ss}", new DateTime(timeValue.Value.Ticks));
                    break;
                case DurationUnits.MMColonSSdotFFF:
                    // Adds milliseconds: 1 min 2.5 s shows as 01:02.500.
                    tempDisplayString = string.Format("{0:mm\\:ss.fff}", new DateTime(timeValue.Value.Ticks));
                    break;
                case DurationUnits.SSdotFFF:
                    // The format string ends in a space, so 1.5 s shows as "01.500 " with a
                    // trailing space.
                    tempDisplayString = string.Format("{0:ss.fff }", new DateTime(timeValue.Value.Ticks));
                    break;
                default:
                    // Any other unit falls back to TimeSpan's default text.
                    tempDisplayString = timeValue.Value.ToString();
                    break;
            }
            return tempDisplayString;
        }

        public IEditorValidationService ValidationService
        {
            get { return (IEditorValidationService)GetValue(ValidationServiceProperty); }
            set { SetValue(ValidationServiceProperty, value); }
        }

        public string PropertyLabel
        {
            get { return (string)GetValue(PropertyLabelProperty); }
            set { SetValue(PropertyLabelProperty, value); }
        }
    }
}
