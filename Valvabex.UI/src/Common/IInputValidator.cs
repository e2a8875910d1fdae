namespace Valvabex.UI.Common
{
    /// <summary>
    /// This interface is implemented by any input control that wishes to provide input value validation
    /// </summary>
    public interface IInputValidator
    {
        /// <summary>
        /// Gets or sets the validation service.
        /// </summary>
        /// <value>The validation service.</value>
        IEditorValidationService ValidationService { get; set; }

        /// <summary>
        /// Gets or sets the property label.
        /// </summary>
        /// <value>The property label.</value>
        string PropertyLabel { get; set; }
    }
}
