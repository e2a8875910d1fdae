namespace Valvabex.UI.ViewModels.Dialogs
{
    using System.Windows.Input;

    /// <summary>
    /// This interface defines the commands and button contents offered by a dialog.
    /// </summary>
    public interface IDialogCommands
    {
        /// <summary>
        /// Gets the command executed by the action button of the dialog.
        /// </summary>
        ICommand ActionCommand { get; }

        /// <summary>
        /// Gets the command executed by the cancel button of the dialog.
        /// </summary>
        ICommand CancelCommand { get; }

        /// <summary>
        /// Gets the content of the action button.
        /// </summary>
        object ActionCommandContent { get; }

        /// <summary>
        /// Gets the content of the cancel button.
        /// </summary>
        object CancelCommandContent { get; }
    }
}
