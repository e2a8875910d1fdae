namespace Valvabex.UI.Common
{
    /// <summary>
    /// This interface defines an editor validation service, which is used during input value validation
    /// In case of invalid value UpdateSouirce is set to false, and an editor window opens, showing warning
    /// information. The service abstracts visual warning about invalid value.
    /// </summary>
    public interface IEditorValidationService
    {
        /// <summary>
        /// Validates the specified newValue of a property.
        /// </summary>
        /// <param name="propertyName">The property key.</param>
        /// <param name="propertyLabel">The property label.</param>
        /// <param name="value">The newValue.</param>
        /// <returns><c>True</c> if valid.
        /// Note: the validation should set an error to a model object, or this being displayed in an editor</returns>
        bool Validate(string propertyName, string propertyLabel, object value);

        /// <summary>
        /// Called when an input value is invalid.
        /// </summary>
        /// <param name="errorType">Type of the error.</param>
        /// <param name="propertyName">Name of the property.</param>
        /// <param name="propertyLabel">The property label.</param>
        /// <param name="value">The newValue.</param>
        /// <param name="minValue">The minimum allowed newValue.</param>
        /// <param name="maxValue">The maximum allowed newValue.</param>
        /// <param name="parameter">Any parameters to use when constructing error string.</param>
        void OnInputValueError(ValidationErrorType errorType, 
            string propertyName, 
            string propertyLabel,
            object value, 
            object minValue, 
            object maxValue,
            object parameter = null);
    }
}
