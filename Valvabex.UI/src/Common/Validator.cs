/*
 * Describes per-property validation rules and applies them to an object through reflection. Each
 * PropertyValidationMetadata checks for null, an inclusive min/max range and the count of decimal
 * digits, and the domain and regex subclasses run those base checks before their own. Each rule
 * also turns an error code into user-facing text. Validator groups rules by property name, reads
 * the current property value by name, runs every rule registered for it and joins the descriptions
 * with new lines; this feeds the IDataErrorInfo indexer, IsValid and Error. It can also reset
 * failing properties to rule defaults and show an error dialog through an optional DialogService.
 */
namespace Valvabex.UI.Common
{
    using Valvabex.UI.ViewModels;
    using Valvabex.UI.ViewModels.Dialogs;
    using System;
    using System.Collections.Generic;
    using System.Globalization;
    using System.Linq;
    using System.Reflection;
    using System.Text.RegularExpressions;
    using System.Windows;

    /// <summary>
    /// Holds one rule for a property whose values compare as T; the constructor chosen decides
    /// which checks Validate runs.
    /// </summary>
    public class PropertyValidationMetadata<T> : IPropertyValidation where T : IComparable<T>
    {
        /// <summary>
        /// Creates a rule that checks only for null: Precision -1 keeps the precision check off and
        /// no range is set.
        /// </summary>
        public PropertyValidationMetadata(string name, string label, T defVal, bool nulls = false)
        {
            PropertyName = name;
            PropertyLabel = label;
            Default = defVal;
            AllowsNull = nulls;
            Precision = -1;
            ValidateForPrecision = Precision >= 0;
            ValidateForRange = false;
        }

        /// <summary>
        /// Adds an inclusive range; MinValue and MaxValue are used by Validate and by the error
        /// text.
        /// </summary>
        public PropertyValidationMetadata(string name, string label, T min, T max, T defVal, bool nulls = false, string unit = "")
            : this(name, label, defVal, nulls)
        {
            MinValue = min;
            MaxValue = max;
            ValidateForRange = true;
            MeasurementUnit = unit;
        }

        /// <summary>
        /// Chains with an empty unit and sets MeasurementUnit afterwards. A precision of 0 or more
        /// turns on the digit check, so precision 2 accepts 1.25 but rejects 1.255.
        /// </summary>
        public PropertyValidationMetadata(string name, string label, T min, T max, T defVal, int precision, bool nulls = false, string unit = "")
            : this(name, label, min, max, defVal, nulls, "")
        {
            Precision = precision;
            ValidateForPrecision = Precision >= 0;
            MeasurementUnit = unit;
        }

        public string PropertyName { get; protected set; }

        public string MeasurementUnit { get; protected set; }

        public string PropertyLabel { get; protected set; }

        public Type PropertyType { get; protected set; }

        public T MinValue { get; protected set; }
        public T MaxValue { get; protected set; }

        public int Precision { get; protected set; }

        public bool AllowsNull { get; protected set; }

        public T Default { get; protected set; }

        /// <summary>
        /// Boxed Default, which Validator.UpdateDefaultValues writes back into the property.
        /// </summary>
        public object DefaultValue { get { return Default; } }

        protected bool ValidateForRange { get; set; }

        protected bool ValidateForPrecision { get; set; }

        /// <summary>
        /// Returns the first failing check in the order null, range, precision, so a value that is
        /// both out of range and too precise reports OutOfRange.
        /// </summary>
        public virtual ValidationErrorType Validate(object value)
        {
            if (value == null)
            {
                if (!AllowsNull)
                    return ValidationErrorType.EmptyValue;
                else
                    return ValidationErrorType.None;
            }

            if (ValidateForRange && !(value is Nullable))
            {
                // A non-null value must be a boxed T, otherwise the cast throws
                // InvalidCastException.
                var v = (T)value;
                if (v.CompareTo(MinValue) < 0)
                    return ValidationErrorType.OutOfRange;

                if (v.CompareTo(MaxValue) > 0)
                    return ValidationErrorType.OutOfRange;
            }

            // Digits are counted in the value as printed in the current culture. With Precision 0,
            // 12.5 has 1 digit and fails, while 1E-05 has no separator and counts as 0.
            if (ValidateForPrecision)
            {
                if (value is double && ((double)value).GetLengthAfterDecimalPoint(CultureInfo.CurrentCulture) > Precision)
                    return ValidationErrorType.InvalidPrecision;

                if (value is float && Tools.GetLengthAfterDecimalPoint((float)value, CultureInfo.CurrentCulture) > Precision)
                    return ValidationErrorType.InvalidPrecision;
            }

            return ValidationErrorType.None;
        }

        /// <summary>
        /// Builds the message for a code returned by Validate. Any code other than None, EmptyValue
        /// and InvalidPrecision, including OutOfRange and InvalidFormat, gets the plain range
        /// sentence; for example Min 0, Max 10 and unit "mm" give "please enter a value between 0
        /// and 10 mm.".
        /// </summary>
        public virtual string GetErrorDescription(ValidationErrorType error)
        {
            if (error == ValidationErrorType.None)
                return string.Empty;
            if (error == ValidationErrorType.EmptyValue)
                return "Empty value is not acceptable.";

            var desc = "please enter a value between {0} and {1} {2}.";
            var descWithPrecision = "please enter a value between {0} and {1} {2} with precision 0.{3}";

            var description = error == ValidationErrorType.InvalidPrecision ? descWithPrecision : desc;
            string min = "", max = "";
            // TimeSpan bounds are printed, parsed back and reformatted so that spans of a day or
            // more show total hours.
            if (typeof(T) == typeof(TimeSpan))
            {
                min = CustomTimeSpanFormat(TimeSpan.Parse(this.MinValue.ToString()));
                max = CustomTimeSpanFormat(TimeSpan.Parse(this.MaxValue.ToString()));
            }
            else
            {
                min = this.MinValue.ToString();
                max = this.MaxValue.ToString();
            }
            return string.Format(description, min, max, MeasurementUnit, this.Precision);
        }

        /// <summary>
        /// Following operation is done because timeSpan.ToString() does not show hours if value of hour exceeds 24. For example 25 hours 
        /// is shown as 1.01:00:00, instead the correct output should be 25:00:00
        /// </summary>
        private string CustomTimeSpanFormat(TimeSpan? timeValue)
        {
            // When Days is above zero, hours are Hours + Days * 24, minutes and seconds are padded
            // to two digits and fractional seconds are dropped, so 1.02:05:09 becomes "26:05:09";
            // otherwise the default TimeSpan text is used.
            string timeValueString = "";
            if (timeValue.Value.Days > 0)
            {
                string minutes = timeValue.Value.Minutes.ToString();
                string seconds = timeValue.Value.Seconds.ToString();
                int hours = timeValue.Value.Hours + timeValue.Value.Days * 24;
                if (timeValue.Value.Minutes < 10)
                {
                    minutes = "0" + minutes;
                }
                if (timeValue.Value.Seconds < 10)
                {
                    seconds = "0" + seconds;
                }
                timeValueString = hours + ":" + minutes + ":" + seconds;
            }
            else
            {
                timeValueString = timeValue.Value.ToString();
            }
            return timeValueString;

        }
    }

    /// <summary>
    /// Rule that also requires the value to be one of a fixed set of allowed values; a null Domain
    /// skips that check.
    /// </summary>
    public class DomainPropertyValidationMetadata<T> : PropertyValidationMetadata<T>
        where T : IComparable<T>
    {
        public DomainPropertyValidationMetadata(string name, string label, T defVal, IEnumerable<T> domain, bool nulls = false)
            : base(name, label, defVal, nulls)
        {
            Domain = domain;
        }

        public override ValidationErrorType Validate(object value)
        {
            // Base checks run first; a null value that passes them is never cast.
            ValidationErrorType result = base.Validate(value);
            if (result != ValidationErrorType.None)
                return result;

            if (Domain != null && value != null)
            {
                var val = (T)value;
                // Membership uses LINQ Contains, which uses the default equality of T.
                if (!Domain.Contains(val))
                    return ValidationErrorType.OutOfRange;
            }

            return ValidationErrorType.None;
        }

        /// <summary>
        /// For OutOfRange with a domain, the range sentence is replaced by a list of the allowed
        /// values; every other code falls back to the base text.
        /// </summary>
        public override string GetErrorDescription(ValidationErrorType error)
        {
            if (Domain != null && error == ValidationErrorType.OutOfRange)
            {
                string str = "The value does not fall in the list of possible values" + Environment.NewLine;
                int i = 0;
                foreach (var v in Domain)
                {
                    if (i > 0)
                    {
                        str += ", ";
                        // Trace: entries 0 to 5 are written, and on a seventh entry the separator
                        // and " ... " are appended and the loop stops, so at most six values are
                        // shown.
                        if (i > 5)
                        {
                            str += " ... ";
                            break;
                        }
                    }

                    str += (v == null) ? "null" : v.ToString();

                    ++i;
                }

                return str;
            }

            return base.GetErrorDescription(error);
        }

        public IEnumerable<T> Domain { get; protected set; }
    }

    /// <summary>
    /// Rule that also requires the value's string form to match a regular expression.
    /// </summary>
    public class RegexPropertyValidationMetadata<T> : PropertyValidationMetadata<T>
        where T : IComparable<T>
    {
        public RegexPropertyValidationMetadata(string name, string label, T defVal, string regularExpression, bool nulls = false)
            : base(name, label, defVal, nulls)
        {
            RegularExpression = regularExpression;
        }

        public override ValidationErrorType Validate(object value)
        {
            ValidationErrorType result = base.Validate(value);
            if (result != ValidationErrorType.None)
                return result;

            if (!string.IsNullOrWhiteSpace(RegularExpression) && value != null)
            {
                // The pattern is compiled on each call. Match finds it anywhere in the string
                // unless the pattern itself is anchored, so "\d+" accepts "ab12".
                Regex regularExpression = new Regex(RegularExpression);
                Match match = regularExpression.Match(value.ToString());
                // A successful but empty match, such as "\d*" against "abc", still counts as
                // InvalidFormat unless the rule allows null.
                if (!match.Success || (string.IsNullOrEmpty(match.Value) && !AllowsNull))
                    return ValidationErrorType.InvalidFormat;
            }

            return ValidationErrorType.None;
        }

        public override string GetErrorDescription(ValidationErrorType error)
        {
            if (!string.IsNullOrWhiteSpace(RegularExpression) && error == ValidationErrorType.InvalidFormat)
                return string.Format("Invalid format. Format must match {0}", RegularExpression);

            return base.GetErrorDescription(error);
        }
        public string RegularExpression { get; protected set; }
    }

    /// <summary>
    /// Holds the rule lists for the properties of ValidatedObject and answers validation queries by
    /// reading each property by name through reflection.
    /// </summary>
    public class Validator : IDataValidation, System.ComponentModel.IDataErrorInfo, IEditorValidationService
    {
        /// <summary>
        /// Keyed by property name; each list keeps its rules in the order they were added.
        /// </summary>
        Dictionary<string, List<IPropertyValidation>> _propertiesMetadata = new Dictionary<string, List<IPropertyValidation>>();
        /// <summary>
        /// Names that have at least one rule, in order of first registration; ValidatedProperties,
        /// IsValid and Error walk this list.
        /// </summary>
        List<string> _propertiesToValidate = new List<string>();
        public Validator(object validatedObject)
        {
            ValidatedObject = validatedObject;
        }

        public object ValidatedObject { get; set; }

        public Dictionary<string, List<IPropertyValidation>> PropertiesMetadata
        {
            get { return _propertiesMetadata; }
        }

        public IDialogService DialogService { get; set; }

        /// <summary>
        /// Returns null for a name with no rules, and an empty string when every rule passes;
        /// otherwise it joins the description of each failing rule with new lines. A registered
        /// name must exist as a property on ValidatedObject, or GetProperty yields null and the
        /// GetValue call throws.
        /// </summary>
        public virtual string GetValidationError(string propertyName)
        {
            String result = string.Empty;
            if (PropertiesMetadata.ContainsKey(propertyName))
            {
                object val = ValidatedObject.GetType().GetProperty(propertyName).GetValue(ValidatedObject, null);
                var metaList = PropertiesMetadata[propertyName];
                ValidationErrorType err = ValidationErrorType.None;
                foreach (IPropertyValidation propertyMetadata in metaList)
                {
                    err = propertyMetadata.Validate(val);
                    if (err != ValidationErrorType.None)
                        result = Tools.Concatenate(result, propertyMetadata.GetErrorDescription(err), Environment.NewLine);
                }

                return result;
            }

            return null;
        }

        /// <summary>
        /// Adding the same rule instance twice stores it twice, so its error text appears twice.
        /// </summary>
        public virtual void AddPropertyValidation(IPropertyValidation propertyValidation)
        {
            string name = propertyValidation.PropertyName;
            List<IPropertyValidation> metaList;
            if (PropertiesMetadata.ContainsKey(name))
                metaList = PropertiesMetadata[name];
            else
            {
                metaList = new List<IPropertyValidation>();
                PropertiesMetadata.Add(name, metaList);
                _propertiesToValidate.Add(name);
            }
            metaList.Add(propertyValidation);
        }

        /// <summary>
        /// Removes one occurrence; when the last rule for a name goes, the name leaves both the
        /// dictionary and the ordered list.
        /// </summary>
        public virtual void RemovePropertyValidation(IPropertyValidation propertyValidation)
        {
            string name = propertyValidation.PropertyName;
            if (PropertiesMetadata.ContainsKey(name))
            {
                List<IPropertyValidation> metaList = PropertiesMetadata[name];
                metaList.Remove(propertyValidation);
                if (metaList.Count == 0)
                {
                    PropertiesMetadata.Remove(name);
                    _propertiesToValidate.Remove(name);
                }
            }
        }

        public virtual bool ContainsPropertyValidation(IPropertyValidation propertyValidation)
        {
            string name = propertyValidation.PropertyName;
            return (PropertiesMetadata.ContainsKey(name) && PropertiesMetadata[name].Contains(propertyValidation));
        }

        /// <summary>
        /// With updateOnErrorOnly true, writes the default of each rule that rejects the current
        /// value; with false, writes every rule's default, so the last rule for a property wins.
        /// The value is read once per property, so every rule checks the value as it was before any
        /// default was written.
        /// </summary>
        public void UpdateDefaultValues(bool updateOnErrorOnly = true)
        {
            foreach (var kvp in PropertiesMetadata)
            {
                var propertyMeta = kvp.Value;
                var propertyName = kvp.Key;
                PropertyInfo property = ValidatedObject.GetType().GetProperty(propertyName);
                object val = property.GetValue(ValidatedObject, null);
                foreach (var item in propertyMeta)
                {
                    var valError = item.Validate(val);
                    if (valError != ValidationErrorType.None || !updateOnErrorOnly)
                    {
                        property.SetValue(ValidatedObject, item.DefaultValue, null);
                    }
                }
            }
        }
        #region IDataErrorInfo Members

        /// <summary>
        /// Stops at the first property that has error text.
        /// </summary>
        public bool IsValid
        {
            get
            {
                foreach (string p in ValidatedProperties)
                {
                    if (!string.IsNullOrEmpty(GetValidationError(p)))
                        return false;
                }
                return true;
            }
        }

        public string[] ValidatedProperties
        {
            get { return _propertiesToValidate.ToArray(); }
        }

        /// <summary>
        /// Lists each failing property as "label: errors", one per line, labelled by its first
        /// rule's PropertyLabel.
        /// </summary>
        public virtual string Error
        {
            get
            {
                String result = string.Empty;
                foreach (string p in ValidatedProperties)
                {
                    var errorValue = GetValidationError(p);
                    if (!string.IsNullOrEmpty(errorValue))
                    {
                        string label;
                        if (PropertiesMetadata.ContainsKey(p) && PropertiesMetadata[p].Count > 0)
                            label = PropertiesMetadata[p][0].PropertyLabel;
                        else
                            label = p;

                        result = Tools.Concatenate(result, String.Format("{0}: {1}", label, errorValue), Environment.NewLine);
                    }
                }

                return result;
            }
        }

        public string this[string columnName]
        {
            get { return GetValidationError(columnName); }
        }

        #endregion IDataErrorInfo Members

        #region IEditorValidationService Members

        /// <summary>
        /// No-op hooks for the editor service; Validate below accepts every value unless
        /// overridden.
        /// </summary>
        public virtual void InvalidateStatus()
        {
        }

        public virtual bool Validate(string propertyName, string propertyLabel, object value)
        {
            return true;
        }

        /// <summary>
        /// Builds a dialog message from the rules for propertyName, which must be registered or the
        /// dictionary lookup throws KeyNotFoundException. The text starts as "label of value is
        /// invalid," (for example "Width of 12 is invalid,") and gains each failing rule's
        /// description. An EmptyValue result replaces the whole message with the min/max sentence,
        /// and later failures append to that.
        /// </summary>
        public virtual void OnInputValueError(ValidationErrorType errorType, string propertyName, string propertyLabel, object value, object minValue, object maxValue, object parameter)
        {
            string caption = "Invalid value";
            string message = string.Format("{1} of {0} is invalid,", value, propertyLabel);
            List<IPropertyValidation> metaList = PropertiesMetadata[propertyName];
            ValidationErrorType err = ValidationErrorType.None;
            foreach (IPropertyValidation propertyMetadata in metaList)
            {
                err = propertyMetadata.Validate(value);
                if (err != ValidationErrorType.None)
                {
                    if (err == ValidationErrorType.EmptyValue)
                    {
                        message = string.Format("Please enter a value in the correct format between {0} and {1}.", minValue, maxValue);
                    }
                    else
                    {
                        message = Tools.Concatenate(message, propertyMetadata.GetErrorDescription(err), Environment.NewLine);
                    }
                }
            }
            // No dialog appears without a DialogService; the owner is null when ValidatedObject is
            // not an ItemViewModel.
            if (DialogService != null)
            {
                DialogService.ShowMessageBox(message, caption
                        , MessageBoxButton.OK, MessageBoxImage.Error
                        , ValidatedObject as ItemViewModel);
            }
        }
        #endregion IEditorValidationService Members
    }
}
