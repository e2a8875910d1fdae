using System.ComponentModel;

namespace Valvabex.Instruments.Ares
{
    /// <summary>
    /// Provides input validation over a set of validated properties.
    /// </summary>
    public interface IInputValidation : IDataErrorInfo
    {
        /// <summary>
        /// Gets whether all validated properties are valid.
        /// </summary>
        bool IsValid { get; }

        /// <summary>
        /// Gets the names of the properties subject to validation.
        /// </summary>
        string[] ValidatedProperties { get; }

        /// <summary>
        /// Gets the validation error for the given property.
        /// </summary>
        /// <param name="propertyName">The name of the property to validate.</param>
        /// <returns>The validation error message.</returns>
        string GetValidationError(string propertyName);
    }
}
