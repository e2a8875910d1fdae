namespace Valvabex.UI.Common
{

    /// <summary>
    /// This enum is used in conjunction with IPropertyValidation interface, as a return results from Validate() method
    /// </summary>
    public enum ValidationErrorType
    {
        /// <summary>
        /// No error
        /// </summary>
        None,

        /// <summary>
        /// Invalid text format for the certain value type. 
        /// For example, if the editor can handle only certain numeric input it will cause invalid text error if any letter is entered.
        /// </summary>
        InvalidText,

        /// <summary>
        /// Input value is out of range. 
        /// </summary>
        OutOfRange,

        /// <summary>
        /// Input value has an invalid precision. 
        /// </summary>
        InvalidPrecision,

        /// <summary>
        /// Input value does not satisfy some other conditions (such as it cannot be NaN, or Infinity)
        /// </summary>
        InvalidValue,

        /// <summary>
        /// Response value cannot return empty string.
        /// </summary>
        EmptyValue,

        /// <summary>
        /// Response value does not match specified format
        /// </summary>
        InvalidFormat,

        /// <summary>
        /// Errors reported by the validation editors
        /// </summary>
        IncorrectFormat,
        ValueOutOfRange,
        ValueShouldBeDouble
    }

    /// <summary>
    /// Validation rule for one named property, with its display label and default value.
    /// </summary>
    public interface IPropertyValidation
    {
        string PropertyName { get; }

        string PropertyLabel { get; }

        object DefaultValue { get; }

        /// <summary>
        /// Returns None when the value is acceptable, otherwise the kind of failure.
        /// </summary>
        ValidationErrorType Validate(object value);

        /// <summary>
        /// Maps an error kind from Validate to display text, so callers need not build messages
        /// themselves.
        /// </summary>
        string GetErrorDescription(ValidationErrorType error);
    }
}
