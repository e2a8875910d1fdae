namespace Valvabex.UI.ViewModels
{
    using System.Windows.Input;

    /// <summary>
    /// Implemented by any view model or dialog that can supply help; CommonDialogBase both
    /// implements it and forwards its help requests to another implementer, letting help requests
    /// chain up to an owner.
    /// </summary>
    public interface IHelpAware
    {
        /// <summary>
        /// Gets the help command. The help command is usually executed by a dialog and its commands, which call their help
        /// provider ViewModel's help command in turn. This way, no instrument specific logic resides in the dialogs or any common components.
        /// </summary>
        /// <value>The help command.</value>
        ICommand HelpCommand { get; }

        /// <summary>
        /// This property is implemented by ViewModelBase class and can be overriden by derived classes to return
        /// any customized parameter object to a help router, which in turn has to interpret this parameter and provides
        /// a fully qualified file path to an online help file, based on some instrument specific business logic
        /// </summary>
        object HelpParameter { get; set;}
    }
}
