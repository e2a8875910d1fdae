namespace Valvabex.UI.ViewModels.Dialogs
{
    using System;
    using System.Windows.Input;

    /// <summary>
    /// This class is a view model base class suitable for Dialog view models.
    /// </summary>
    public class CommonDialogBase: ViewModelBase, IDialogCommands, IHelpAware
    {
        /// <summary>
        /// The help provider that is used when providing help
        /// </summary>
        private IHelpAware _helpProvider;

        /// <summary>
        /// Value passed to the help provider's command on execute; null is passed on when never
        /// set.
        /// </summary>
        private object _helpParameter;
        private RelayCommand _helpCommand;
        private RelayCommand _actionCommand;
        private RelayCommand _cancelCommand;
        private object _actionCommandContent;
        private object _cancelCommandContent;

        /// <summary>
        /// Initializes a new instance of the <see cref="CommonDialogBase"/> class.
        /// </summary>
        /// <param name="helpProvider">The help provider that is used when providing help</param>
        public CommonDialogBase(IHelpAware helpProvider=null)
        {
            // A null provider is allowed and leaves the dialog without help: HelpCommand then
            // returns null and CanExecuteHelp returns false.
            _helpProvider = helpProvider;
        }

        /// <summary>
        /// Gets the ActionCommand object that executes when the user presses the action button in the Dialog window, 
        /// such as OK, Next etc.
        /// </summary>
        /// <value>The action command.</value>
        public ICommand ActionCommand
        {
            get
            {
                // Created lazily on first read so every later read returns the same instance,
                // which keeps bound buttons attached to one command object.
                if (_actionCommand == null)
                {
                    // The lambdas call the virtual members on each invocation, so overrides in
                    // derived dialogs take effect without replacing the command.
                    _actionCommand = new RelayCommand(
                        (p) => ExecuteAction(p),
                        (p) => CanExecuteAction(p));
                }

                return _actionCommand;
            }
        }

        /// <summary>
        /// Determines whether this instance can execute action, which corresponds to a button defined in the Dialog window
        /// </summary>
        /// <param name="parameter">Not implemented</param>
        /// <returns><c>true</c> if this instance can execute the specified parameter; otherwise, <c>false</c>.</returns>
        public virtual bool CanExecuteAction(object parameter)
        {
            return true;
        }

        /// <summary>
        /// Executes when the user presses a button defined in the Dialog window, corresponding to this command.
        /// </summary>
        /// <param name="parameter">Not Implemented</param>
        public virtual void ExecuteAction(object parameter)
        {
        }

        /// <summary>
        /// Gets the CancelCommand object that executes when the user presses the CANCEL button in the Dialog window
        /// </summary>
        /// <value>The cancel command.</value>
        public ICommand CancelCommand
        {
            get
            {
                // Same lazy, single-instance creation as the action command, routing to the
                // overridable cancel members.
                if (_cancelCommand == null)
                {
                    _cancelCommand = new RelayCommand(
                        (p) => ExecuteCancel(p),
                        (p) => CanExecuteCancel(p));
                }

                return _cancelCommand;
            }
        }

        /// <summary>
        /// Determines whether this instance can execute the Cancel command, which corresponds 
        /// to a button defined in the Dialog window, such as Cancel etc.
        /// </summary>
        /// <param name="parameter">Not implemented</param>
        /// <returns><c>true</c> if this instance can execute the specified parameter; otherwise, <c>false</c>.</returns>
        public virtual bool CanExecuteCancel(object parameter)
        {
            return true;
        }

        /// <summary>
        /// Executes when the user presses the button coresponding to the Cancel command defined in the Dialog window.
        /// </summary>
        /// <param name="parameter">Not implemented</param>
        public virtual void ExecuteCancel(object parameter)
        {
        }

        /// <summary>
        /// Gets or sets the content of the Action command button. It could be a string, or any other
        /// visual element which is used as a content for a button.
        /// </summary>
        public object ActionCommandContent
        {
            get { return _actionCommandContent; }
            set
            {
                // Compared by reference, so assigning an equal but distinct string still raises
                // PropertyChanged.
                if (_actionCommandContent != value)
                {
                    _actionCommandContent = value;
                    OnPropertyChanged("ActionCommandContent");
                }
            }
        }

        /// <summary>
        /// Gets or sets the content of the Cancel command button. It could be a string, or any other
        /// visual element which is used as a content for a button.
        /// </summary>
        public object CancelCommandContent
        {
            get { return _cancelCommandContent; }
            set
            {
                if (_cancelCommandContent != value)
                {
                    _cancelCommandContent = value;
                    OnPropertyChanged("CancelCommandContent");
                }
            }
        }

        /// <summary>
        /// Gets the help command, which executes when the user requests help from the dialog.
        /// </summary>
        public ICommand HelpCommand
        {
            get
            {
                // With no help provider this getter returns null on every read, so a bound help
                // button has no command rather than a disabled one.
                if (_helpCommand == null && _helpProvider != null)
                {
                    _helpCommand = new RelayCommand(
                        (p) => ExecuteHelp(p),
                        (p) => CanExecuteHelp(p));
                }

                return _helpCommand;
            }
        }

        /// <summary>
        /// Determines whether the help command can be executed in the dialog
        /// </summary>
        /// <param name="parameter">Not implemented</param>
        /// <returns><c>true</c> if this instance can execute the specified parameter; otherwise, <c>false</c>.</returns>
        public virtual bool CanExecuteHelp(object parameter)
        {
            return _helpProvider != null;
        }

        /// <summary>
        /// Executes the help command. This method calls the execution of HelpCommand in the 
        /// _helpProvider (Parent dialog or view model)
        /// </summary>
        /// <param name="parameter">Not implemented</param>
        public virtual void ExecuteHelp(object parameter)
        {
            // Forwards to the provider's own help command with this dialog's HelpParameter; it
            // does not check CanExecute on the provider's command first.
            _helpProvider.HelpCommand.Execute(this.HelpParameter);
        }

        /// <summary>
        /// Gets or sets the help parameter
        /// </summary>
        public object HelpParameter
        {
            get
            {
                return _helpParameter;
            }

            set
            {
                // Reference comparison; only a different object instance raises PropertyChanged.
                if (_helpParameter != value)
                {
                    _helpParameter = value;
                    OnPropertyChanged("HelpParameter");
                }
            }
        }
    }
}
