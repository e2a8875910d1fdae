using System.Windows.Input;

namespace Valvabex.UI.ViewModels
{
    /// <summary>
    /// Implements an item in a wizard. This class represents a wizard item view model item that contains reference to a parent wizard.
    /// It implements commands that interact with the wizard (<see cref="NextCommand"/>, <see cref="BackCommand"/>, <see cref="AbortCommand"/>).
    /// </summary>
    public class WizardItemViewModel : ItemViewModel
    {
        /// <summary>
        /// The parent wizard; all navigation commands go through it.
        /// </summary>
        private WizardViewModel _wizard;
        private RelayCommand _nextCommand;
        private RelayCommand _backCommand;
        private RelayCommand _abortCommand;
        private RelayCommand _helpCommand;

        /// <summary>
        /// Initializes a new instance of <b>WizardItemViewModel</b> class.
        /// </summary>
        public WizardItemViewModel()
        {
        }
        /// <summary>
        /// Initializes a new instance of <b>WizardItemViewModel</b> class.
        /// </summary>
        /// <param name="wizard">A parent wizard for this wizard item.</param>
        public WizardItemViewModel(WizardViewModel wizard)
        {
            // Items added to a wizard's Items collection get Wizard set there, so the
            // parameterless constructor is enough in that case.
            Wizard = wizard;
        }
        /// <summary>
        /// Gets or sets parent <see cref="WizardViewModel">wizard</see>.
        /// </summary>
        public WizardViewModel Wizard
        {
            get { return _wizard; }
            set
            {
                if (_wizard != value)
                {
                    _wizard = value;
                    OnPropertyChanged("Wizard");
                }
            }
        }
        /// <summary>
        /// Gets an ICommand implementation which is linked to commands of parent wizard. The command is implemented using <see cref="MVVMCommon.RelayCommand"/> class.
        /// </summary>
        public ICommand NextCommand
        {
            get
            {
                // Created once; the delegates call virtual methods so branch items can override
                // them.
                if (_nextCommand == null)
                    _nextCommand = new RelayCommand(p => ExecuteNext(p), p => CanExecuteNext(p));
                return _nextCommand;
            }
        }

        /// <summary>
        /// Determines whether <see cref="NextCommand"/> can be executed by evaluating whether <see cref="Wizard"/> <see cref="WizardViewModel.CanMoveToNextItem">can move to next item</see>.
        /// </summary>
        /// <param name="parameter">Command parameter.</param>
        /// <returns>True if the parent wizard is not null and it <see cref="WizardViewModel.CanMoveToNextItem">can move to next item</see>, false otherwise.</returns>
        public virtual bool CanExecuteNext(object parameter)
        {
            // Disabled when there is no parent wizard, which keeps ExecuteNext from running on a
            // null Wizard.
            return Wizard != null && Wizard.CanMoveToNextItem();
        }
        /// <summary>
        /// Executes the next command on the wizard implicitly by calling <see cref="WizardViewModel.MoveToNextItem()">MoveToNextItem</see> method.
        /// </summary>
        /// <param name="parameter">Command parameter.</param>
        public virtual void ExecuteNext(object parameter)
        {
            // Assumes Wizard is set; CanExecuteNext guards command use, but direct calls are not
            // guarded.
            Wizard.MoveToNextItem();
        }

        /// <summary>
        /// Gets an ICommand implementation which is linked to commands of parent wizard. The command is implemented using <see cref="MVVMCommon.RelayCommand"/> class.
        /// </summary>
        public ICommand BackCommand
        {
            get
            {
                if (_backCommand == null)
                    _backCommand = new RelayCommand(p => ExecuteBack(p), p => CanExecuteBack(p));
                return _backCommand;
            }
        }

        /// <summary>
        /// Determines whether <see cref="BackCommand"/> can be executed by evaluating whether <see cref="Wizard"/> <see cref="WizardViewModel.CanMoveToPreviousItem">can move to previous item</see>.
        /// </summary>
        /// <param name="parameter">Command parameter.</param>
        /// <returns>True if the parent wizard is not null and it <see cref="WizardViewModel.CanMoveToPreviousItem">can move to previous item</see>, false otherwise.</returns>
        public virtual bool CanExecuteBack(object parameter)
        {
            return Wizard != null && Wizard.CanMoveToPreviousItem();
        }
        /// <summary>
        /// Executes the back command on the wizard implicitly by calling <see cref="WizardViewModel.MoveToPreviousItem()">MoveToPreviousItem</see> method.
        /// </summary>
        /// <param name="parameter">Command parameter.</param>
        public virtual void ExecuteBack(object parameter)
        {
            // Needs a non-null Wizard, like ExecuteNext.
            Wizard.MoveToPreviousItem();
        }

        /// <summary>
        /// Gets an ICommand implementation which is linked to commands of parent wizard. The command is implemented using <see cref="MVVMCommon.RelayCommand"/> class.
        /// </summary>
        public ICommand AbortCommand
        {
            get
            {
                if (_abortCommand == null)
                    _abortCommand = new RelayCommand(p => ExecuteAbort(p), p => CanExecuteAbort(p));
                return _abortCommand;
            }
        }
        /// <summary>
        /// Determines whether <see cref="AbortCommand"/> can be executed by evaluating whether <see cref="Wizard"/> <see cref="WizardViewModel.CanMoveToFirstItem">can move to first item</see>.
        /// </summary>
        /// <param name="parameter">Command parameter.</param>
        /// <returns>True if the parent wizard is not null and it <see cref="WizardViewModel.CanMoveToFirstItem">can move to first item</see>, false otherwise.</returns>
        /// <remarks>In most cases, abort command will be executed when the user decides to cancel wizard.</remarks>
        public virtual bool CanExecuteAbort(object parameter)
        {
            // Disabled when the wizard is empty or already on its first item.
            return Wizard != null && Wizard.CanMoveToFirstItem();
        }
        /// <summary>
        /// Executes the abort command on the wizard implicitly by calling <see cref="WizardViewModel.MoveToFirstItem()">MoveToFirstItem</see> method.
        /// </summary>
        /// <param name="parameter">Command parameter.</param>
        /// <remarks>In most cases, abort command will be executed when the user decides to cancel wizard.</remarks>
        public virtual void ExecuteAbort(object parameter)
        {
            // Needs a non-null Wizard. The move is marked internal (direction 0).
            Wizard.MoveToFirstItem();
        }
        /// <summary>
        /// Gets an ICommand implementation to that is executed by providing help for this instance. The command is implemented using <see cref="MVVMCommon.RelayCommand"/> class.
        /// </summary>
        /// <remarks>Help command is not manipulated by wizard. To implement help functionality for specific wizard's item override <see cref="ExecuteHelp"/> and <see cref="CanExecuteHelp"/>
        /// methods.</remarks>
        public ICommand HelpCommand
        {
            get
            {
                if (_helpCommand == null)
                    _helpCommand = new RelayCommand(p => ExecuteHelp(p), p => CanExecuteHelp(p));
                return _helpCommand;
            }
        }
        /// <summary>
        /// Determines whether <see cref="HelpCommand"/> can be executed.
        /// </summary>
        /// <param name="parameter">Command parameter.</param>
        /// <returns>Always returns <c>true</c>.</returns>
        public virtual bool CanExecuteHelp(object parameter)
        {
            // Enabled always, though the base ExecuteHelp does nothing until overridden.
            return true;
        }
        /// <summary>
        /// Executes the help command.
        /// </summary>
        /// <param name="parameter">Command parameter.</param>
        public virtual void ExecuteHelp(object parameter)
        {
        }
    }
}
