namespace Valvabex.UI.ViewModels.Dialogs
{
    using System;
    using System.Windows;

    /// <summary>
    /// This enum enumerates all valid statuses to be displayed in a dialog window
    /// </summary>
    public enum DialogStatus
    {
        /// <summary>
        /// Everything is fine
        /// </summary>
        Normal,

        /// <summary>
        /// Warning status is being displayed. 
        /// </summary>
        Warning,

        /// <summary>
        /// Error status is being displayed
        /// </summary>
        Error,

        /// <summary>
        /// Busy status is being displayed
        /// </summary>
        Busy,

        /// <summary>
        /// A help window that contains a list of help hints
        /// </summary>
        Help,

        /// <summary>
        /// Help/About dialog
        /// </summary>
        HelpAbout,

        /// <summary>
        /// Check list box with a list of tasks to be opened.
        /// </summary>
        CheckList,

        /// <summary>
        /// With a message (a string) a busy indicator that CloseBusyIndicator closes, as the Portal
        /// screens' "Loading..." boxes; with a view model a normal dialog, as the settings dialogs.
        /// None is taken the same way.
        /// </summary>
        Idle,

        /// <summary>
        /// Further statuses the applications show; DialogsProvider treats them as a normal dialog
        /// </summary>
        InUse,
        Info,
        Information,
        New,
        NoButton,
        None,
        OKAndCancel,
        OKCancel,
        OpenDoor,
        Question,
        SaveDataToFile,
        Settings,
        Success,

        /// <summary>
        /// Other names of Busy: a busy indicator that CloseBusyIndicator closes
        /// </summary>
        BusyIndicator = Busy,
        Pending = Busy
    }

    /// <summary>
    /// This interface encapsulates a service to display instrument specific dialogs
    /// </summary>
    public interface IDialogService
    {
        /// <summary>
        /// Gets or sets the current dialog title.
        /// </summary>
        /// <value>The current dialog title.</value>
        string CurrentDialogTitle { get; set; }

        /// <summary>
        /// Gets a value indicating whether this instance is dialog opened.
        /// </summary>
        /// <value><c>true</c> if this instance is dialog opened; otherwise, <c>false</c>.</value>
        bool IsDialogOpened { get; }

        /// <summary>
        /// Displays the dialog box. By default and action and cancel buttons are disabled and busy today 
        /// indicator is shown as a status, which closes when the dialog is confirmed or closed in any other way.
        /// </summary>
        /// <param name="title">The title.</param>
        /// <param name="dataContext">The context of the dialog (sets a dialog's data context)</param>
        /// <param name="hideDefaultActions">Hide action and cancel buttons</param>
        /// <param name="owner">The owner of the dialog.</param>
        bool DisplayDialogBox(DialogStatus status, string title, object dataContext, bool hideDefaultActions = false, ItemViewModel owner = null);

        /// <summary>
        /// Closes the current dialog.
        /// </summary>
        /// <param name="dialogResult">if set to <c>true</c> [dialog result].</param>
        bool CloseCurrentDialog(bool dialogResult);

        /// <summary>
        /// Closes the busy indicator in the current dialog
        /// </summary>
        bool CloseBusyIndicator();

        /// <summary>
        /// Closes the help dialog.
        /// </summary>
        bool CloseHelpDialog();

        /// <summary>
        /// Shows the message box.
        /// </summary>
        /// <param name="message">The message.</param>
        /// <param name="caption">The caption.</param>
        /// <param name="button">The button.</param>
        /// <param name="icon">The icon.</param>
        /// <param name="okButtonText">The ok button text.</param>
        /// <param name="cancelButtonText">The cancel button text.</param>
        /// <param name="yesButtonText">The yes button text.</param>
        /// <param name="noButtonText">The no button text.</param>
        MessageBoxResult ShowMessageBox(string message, string caption, MessageBoxButton button, MessageBoxImage icon,
            string okButtonText, string cancelButtonText, string yesButtonText, string noButtonText, ItemViewModel owner);

        /// <summary>
        /// Shows the message box.
        /// </summary>
        /// <param name="message">The message.</param>
        /// <param name="caption">The caption.</param>
        /// <param name="buttons">The buttons.</param>
        /// <param name="icon">The icon.</param>
        MessageBoxResult ShowMessageBox(string message, string caption, MessageBoxButton button, MessageBoxImage icon, ItemViewModel owner = null);

        /// <summary>
        /// Shows the yes no message box.
        /// </summary>
        /// <param name="message">The message.</param>
        /// <param name="caption">The caption.</param>
        /// <param name="icon">The icon.</param>
        /// <param name="yesText">The yes text.</param>
        /// <param name="noText">The no text.</param>
        bool ShowYesNoMessageBox(string message, string caption, MessageBoxImage icon, string yesText, string noText, ItemViewModel owner = null);

        /// <summary>
        /// Occurs when dialog box opens.
        /// </summary>
        event EventHandler<DialogEventArgs> DialogOpened;
        /// <summary>
        /// Occurs when dialog box closes.
        /// </summary>
        event EventHandler<DialogEventArgs> DialogClosed;
        /// <summary>
        /// Occurs while dialog box closes. Before it hass been closed down.
        /// </summary>
        event EventHandler<DialogClosingEventArgs> DialogClosing;
    }
}
