namespace Valvabex.UI.ViewModels.Dialogs
{
    using System;
    using System.Windows;

    /// <summary>
    /// This is an extension to IDialogService interface which adds message box statuses to the model
    /// </summary>
    public interface IDialogService2
    {
        /// <summary>
        /// Gets a value indicating whether this instance is message box opened.
        /// </summary>
        /// <value>
        ///   <c>true</c> if this instance is message box opened; otherwise, <c>false</c>.
        /// </value>
        bool IsMessageBoxOpened { get; }

        /// <summary>
        /// Occurs the opening of a message box gets confirmed.
        /// </summary>
        event EventHandler<MessageBoxEventArgs> MessageBoxOpened;
        /// <summary>
        /// Occurs when the message box is about to open. It is possible to cancel opening the box.
        /// </summary>
        event EventHandler<MessageBoxOpeningEventArgs> MessageBoxOpening;

        /// <summary>
        /// Closes all the message boxes on a firstcome-firstserve basis
        /// </summary>
        void CloseAllMessageBoxes(MessageBoxResult result = MessageBoxResult.None);
    }

    /// <summary>
    /// This event argument takes the message box information
    /// </summary>
    public class MessageBoxEventArgs : EventArgs
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="MessageBoxEventArgs"/> class.
        /// </summary>
        /// <param name="message">The message.</param>
        /// <param name="caption">The caption.</param>
        public MessageBoxEventArgs(string message, string caption, MessageBoxImage icon)
        {
            // Values are fixed at construction; the private setters keep handlers from changing
            // them.
            Message = message;
            Caption = caption;
            // The icon travels with the text so handlers can tell warnings from errors without
            // parsing the message.
            Icon = icon;
        }

        /// <summary>
        /// Gets the message.
        /// </summary>
        /// <value>The message.</value>
        public string Message { get; private set; }
        
        /// <summary>
        /// Gets the caption.
        /// </summary>
        /// <value>The caption.</value>
        public string Caption { get; private set; }

        /// <summary>
        /// Gets the icon type.
        /// </summary>
        public MessageBoxImage Icon {get; private set;}

    }

    /// <summary>
    /// This event argument is used to indicate that the message box is about to open.
    /// </summary>
    public class MessageBoxOpeningEventArgs : MessageBoxEventArgs
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="MessageBoxOpeningEventArgs"/> class.
        /// </summary>
        /// <param name="message">The message.</param>
        /// <param name="caption">The caption.</param>
        /// <param name="icon">The icon.</param>
        public MessageBoxOpeningEventArgs(string message, string caption, MessageBoxImage icon) : base(message, caption, icon)
        {

        }

        /// <summary>
        /// Gets or sets a value indicating whether this <see cref="MessageBoxOpeningEventArgs"/> is cancel.
        /// </summary>
        /// <value>
        ///   <c>true</c> if cancel; otherwise, <c>false</c>.
        /// </value>
        public bool Cancel { get; set; }
    }
}
