using System.Windows;
using System.Windows.Input;

namespace Valvabex.UI.Controls
{
    /// <summary>
    /// Arguments for the helper drag events. The same instance goes to the routed handlers and then
    /// to IDragDropManager, so changes made by handlers reach the manager.
    /// </summary>
    public class HelperDragDropEventArgs : RoutedEventArgs
    {
        public HelperDragDropEventArgs(DataObject data, InputEventArgs e)
        {
            this.Data = data;
            this.InputEventArgs = e;
        }

        #region properties

        /// <summary>
        /// Gets or sets the input event arguments.
        /// </summary>
        /// <value>
        /// The input event arguments.
        /// </value>
        protected InputEventArgs InputEventArgs { get; set; }

        /// <summary>
        /// Gets the allowed Drag Drop Effects.
        /// </summary>
        /// <value>
        /// The allowed effects.
        /// </value>
        public DragDropEffects AllowedEffects { get; protected set; }

        /// <summary>
        /// Gets the data passed to the drag-drop event.
        /// </summary>
        /// <value>
        /// The data.
        /// </value>
        public DataObject Data { get; protected set; }

        /// <summary>
        /// Gets or sets the Drag Drop Effects.
        /// </summary>
        /// <value>
        /// The effects.
        /// </value>
        public DragDropEffects Effects { get; set; }

        /// <summary>
        /// Gets or sets the source operation.
        /// </summary>
        /// <value>
        /// The source operation.
        /// </value>
        public DragDropOperation SourceOperation { get; set; }

        /// <summary>
        /// Gets or sets the target operation.
        /// </summary>
        /// <value>
        /// The target operation.
        /// </value>
        public DragDropOperation TargetOperation { get; set; }

        /// <summary>
        /// Gets the key states of modifier keys, such as CONTROL or ALT, and of mouse buttons.
        /// </summary>
        /// <value>
        /// The key states.
        /// </value>
        public DragDropKeyStates KeyStates
        {
            // Read from the live keyboard and mouse state when the property is accessed, not from
            // when the event was raised.
            get
            {
                // calc flags
                DragDropKeyStates flags = DragDropKeyStates.None;

                // check for shift
                if (Keyboard.Modifiers.HasFlag(ModifierKeys.Shift))
                    flags |= DragDropKeyStates.ShiftKey;

                // check for control
                if (Keyboard.Modifiers.HasFlag(ModifierKeys.Control))
                    flags |= DragDropKeyStates.ControlKey;

                // check for ALT
                if (Keyboard.Modifiers.HasFlag(ModifierKeys.Alt))
                    flags |= DragDropKeyStates.AltKey;

                // check mouse buttons
                if (Mouse.LeftButton == MouseButtonState.Pressed)
                    flags |= DragDropKeyStates.LeftMouseButton;
                // Each button is tested on its own, so several buttons can be set at once.
                if (Mouse.RightButton == MouseButtonState.Pressed)
                    flags |= DragDropKeyStates.RightMouseButton;
                if (Mouse.MiddleButton == MouseButtonState.Pressed)
                    flags |= DragDropKeyStates.MiddleMouseButton;

                return flags;
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether the operation has been cancelled.
        /// </summary>
        /// <value>
        /// <c>true</c> if this instance's operation is aborted; otherwise, <c>false</c>.
        /// </value>
        public bool IsAborted { get; set; }

        #endregion

        /// <summary>
        /// Gets drag-drop position relative to the specified element.
        /// </summary>
        /// <param name="relativeTo">The element to compute the current position relative to. Must be a UIElement, ContentElement, or a Visual3D.</param>
        /// <returns></returns>
        public Point GetPosition(IInputElement relativeTo)
        {
            // With no element or no input event there is no position, and an empty point is
            // returned.
            if (relativeTo == null)
                return new Point();

            if (this.InputEventArgs == null)
                return new Point();

            // Uses the stored input event, so a handler gets the position of the input that led to
            // the event even if it was raised later.
            return CommonExtensions.GetPosition(relativeTo, this.InputEventArgs);
        }
    }

    /// <summary>
    /// Defines the allowed drag drop operations.
    /// </summary>
    public enum DragDropOperation
    {
        /// <summary>
        /// No drag drop.
        /// </summary>
        None,
        /// <summary>
        /// Data is copied, but the source is not removed.
        /// </summary>
        Copy,
        /// <summary>
        /// Data is copied from the source and it is removed from the source if the drop target makes the remove operation explicitly.
        /// </summary>
        Move,
        /// <summary>
        /// Data is removed from the source.
        /// </summary>
        Remove
    }

    /// <summary>
    /// Handler signature for the helper drag and drop routed events.
    /// </summary>
    public delegate void HelperDragDropEventHandler(object sender, HelperDragDropEventArgs e);
}
