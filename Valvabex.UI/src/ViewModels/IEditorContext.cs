namespace Valvabex.UI.ViewModels
{
    /// <summary>
    /// This interface can be used in Parameter editors or navigation controls, which needs to retrieve 
    /// information about the parameter it is editing, such as, for example, Temperature Settings editor
    /// uses MinSetPoint and MaxSetPoint parameters to limit its setting's range.
    /// </summary>
    public interface IEditorContext
    {
        /// <summary>
        /// Determines whether this editor context has the specified parameter key and its current value.
        /// </summary>
        /// <param name="propertyName">Name of the property in an object (View model item).</param>
        /// <param name="displayPropertyName">Name of the display property (Header or tooltip).</param>
        /// <param name="currentValue">The value of the parameter which could be used by the editor</param>
        /// <returns><c>true</c> if this instance contains the specified property name; otherwise, <c>false</c>.</returns>
        bool CanEdit(string propertyName, 
            string displayPropertyName, 
            object currentValue);

        /// <summary>
        /// Updates the specified parameter value setting
        /// </summary>
        /// <param name="propertyName">Name of the property in an object (View model item).</param>
        /// <param name="displayPropertyName">Name of the display property (Header or tooltip).</param>
        /// <param name="currentValue">The current value of the parameter.</param>
        /// <param name="newValue">The new value to replace the current value</param>
        /// <returns></returns>
        bool CanUpdate(string propertyName, 
            string displayPropertyName, 
            object currentValue,
            object newValue);

        /// <summary>
        /// Called when parameters has been updated
        /// </summary>
        /// <param name="propertyName">Name of the property in an object (View model item).</param>
        /// <param name="displayPropertyName">Name of the display property (Header or tooltip).</param>
        /// <param name="currentValue">The current value of the parameter.</param>
        /// <param name="oldValue">The old value of the parameter.</param>
        void OnUpdated(string propertyName, 
            string displayPropertyName, 
            object currentValue,
            object oldValue);
    }

    /// <summary>
    /// This interface is used for an external editor situations,
    /// where some editors cannot be developed dynamically but come in separate library with
    /// its own specific external editor types (such as built-in Microsoft editors for Text color and transparency).
    /// 
    /// It must be implemented by instrument specific code to provide an information needed by the external editor and
    /// other functions which replicates the work of a regular editor context.
    /// 
    /// Users of the interface, in its turn, check whether the parameter has a value of type Type, which is
    /// assignable to IExternalEditorContext and casts the pvalue itself to this interface and use Edit method
    /// to provide an external editor for it, supplying any known properties of the parameter to the editor
    /// context.
    /// 
    /// The editor itself is pretty generic but allows to specify different settings, which are fed up by a particular
    /// external editor which implements this interface and uses appropriate Microsoft control to get the information from
    /// the user and return it through this interface.
    /// </summary>
    public interface IExternalEditorContext : IEditorContext
    {
        /// <summary>
        /// Edits the specified parameter settings
        /// </summary>
        /// <param name="propertyName">Name of the property.</param>
        /// <param name="displayPropertyName">Name of the display property.</param>
        /// <param name="currentValue">The current value.</param>
        /// <param name="newValue">The new value.</param>
        /// <returns><c>true</c> if this instance contains the specified property name; otherwise, <c>false</c>.</returns>
        bool Edit(string propertyName, 
            string displayPropertyName, 
            object currentValue,
            out object newValue);
    }
}
