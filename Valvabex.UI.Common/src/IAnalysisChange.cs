namespace Valvabex.UI.Common
{
    /// <summary>
    /// A changed event occurred when analyze control 's object instance has changed
    /// </summary>
    public delegate void CustomWellChangeEventHandler(object sender, System.EventArgs e);
    /// <summary>
    /// Represents the method that handle value changed
    /// </summary>
    /// <typeparam name="T">The type of object sent by and can be accessed by event handler</typeparam>
    /// <param name="e">Represents the object from propertyvalue changed</param>
    public delegate void PropertyValueChangedEventHandler<T>(object sender, PropertyValueChangedEventArgs<T> e);
    /// <summary>
    /// Represents that the control 's object instance has changed
    /// </summary>
    public interface IAnalysisChange
    {
        /// <summary>
        /// Raised when the object instance behind an analysis control changes.
        /// </summary>
        event CustomWellChangeEventHandler CustomWellChange;
    }
}
