namespace Valvabex.UI.Controls
{
    /// <summary>
    /// Defines functionality needed to add MVVM support for drag and drop controls.
    /// </summary>
    public interface IDragDropManager
    {
        /// <summary>
        /// Determines whether the specified item [can start drag].
        /// </summary>
        /// <param name="item">The item to check for authorization.</param>
        /// <returns>
        ///   <c>true</c> if the specified item can start drag; otherwise, <c>false</c>.
        /// </returns>
        bool CanStartDrag(object item);

        /// <summary>
        /// Called when [drag drop event] is raised.
        /// </summary>
        /// <param name="args">The <see cref="HelperDragDropEventArgs"/> instance containing the event data.</param>
        void OnDragDropEvent(object target, HelperDragDropEventArgs args);
    }
}
