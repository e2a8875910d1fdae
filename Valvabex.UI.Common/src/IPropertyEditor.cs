namespace Valvabex.UI.Controls
{
    /// <summary>
    /// The editor of the properties of the wells selected on a plate (see PlateEditorControl).
    /// </summary>
    public interface IPropertyEditor
    {
        /// <summary>
        /// Selects the property item at index, giving it the keyboard focus when setFocus is set.
        /// </summary>
        void SelectPropertyItem(int index, bool setFocus);

        /// <summary>
        /// Selects the property item after the current one.
        /// </summary>
        void SelectNextPropertyItem(bool setFocus);

        /// <summary>
        /// Cancels the edit of the current property and restores its value.
        /// </summary>
        void UndoCurrentProperty();
    }
}
