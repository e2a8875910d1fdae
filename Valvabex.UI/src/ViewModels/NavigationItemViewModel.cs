using System.Windows;
using System.Windows.Input;
using Valvabex.UI.ViewModels.Dialogs;
using Valvabex.Generics;
using Valvabex.Security.Accounts;
using Valvabex.UI.ViewModels.Properties;

namespace Valvabex.UI.ViewModels
{
    /// <summary>
    /// An implementation of <see cref="IViewModel"/> interface that provides implementation for <see cref="INavigationItem"/> interface.
    /// </summary>
    public class NavigationItemViewModel : ItemViewModel, INavigationItem, IHelpAware, INavigationItem2
    {
        /// <summary>
        /// Commands are created the first time they are read and then reused, so bindings always
        /// see one instance.
        /// </summary>
        private RelayCommand _helpCommand;
        private RelayCommand _navigationCommand;
        private object _helpParameter;
        /// <summary>
        /// Created lazily by Log.Initialize on first use of Logger.
        /// </summary>
        private log4net.ILog _logger;


        #region Constructors and Initialization
        /// <summary>
        /// Initializes a new instance of <b>NavigationItemViewModel</b> class.
        /// </summary>
        /// <param name="navigationController"><see cref="NavigationController">Navigation controller</see> instance for this view model.</param>
        /// <param name="dialogService"></param>
        public NavigationItemViewModel(IViewModelsNavigation navigationController, IDialogService dialogService)
        {
            // The parameterless constructor leaves both services null; they must be set before any
            // command, help or error display runs.
            DialogService = dialogService;
            NavigationController = navigationController;
        }
        /// <summary>
        /// Initializes a new instance of <b>NavigationItemViewModel</b> class.
        /// </summary>
        public NavigationItemViewModel() : this(null, null)
        {
        }
        #endregion
        #region Properties
        /// <summary>
        /// Gets or sets IDialogService to use for dialog boxes.
        /// </summary>
        public IDialogService DialogService { get; set; }
        #endregion

        /// <summary>
        /// Gets or sets <see cref="IViewModelsNavigation"/> instance to use for navigation.
        /// </summary>
        /// <value>
        /// The navigation controller.
        /// </value>
        public IViewModelsNavigation NavigationController { get; set; }

        /// <summary>
        /// Default title for error message boxes.
        /// </summary>
        protected virtual string DefaultErrorTitle
        {
            // Used only when both the explicit title and Title are null.
            get { return "Error"; }
        }

        /// <summary>
        /// Provides an instance of the logger
        /// </summary>
        public log4net.ILog Logger
        {
            get
            {
                // Lazy creation here is not guarded across threads.
                if (_logger == null)
                    _logger = Log.Initialize();
                return _logger;
            }
        }

        /// <summary>
        /// Verifies that the run time properties file has been processed as valid.
        /// </summary>
        /// <param name="runtimeProperties"></param>
        /// <returns>Returns true if the runProperties has been indicated as corrupt.</returns>
        public bool CheckForCorruptPayload(ParameterList runtimeProperties)
        {
            // The return value tells callers to stop only for ordinary users on damaged data; a
            // restored payload or a service technician gets the message and false.
            IParameter p;
            
            // A missing or false "PayloadCorrupt" entry means no message and false.
            if (runtimeProperties.TryGetValue("PayloadCorrupt", out p) && p.AsBoolean)
            {
                IParameter pre;
                // A restore is checked first, so it wins over the role check even for service
                // technicians.
                if (runtimeProperties.TryGetValue("PayloadRestored", out pre) && pre.AsBoolean)
                    ShowError(string.Format(Resources.OnError, Resources.PayloadRestoredMessage));
                else if (AccountManager.IsInRole(ValvabexRoles.DefaultServiceTechnicianRoleName))
                    ShowError(string.Format(Resources.OnError, Resources.PayloadCorruptMessageForServiceTechnicians));
                else
                {
                    // Only non-technician users with unrestored damaged data get true.
                    ShowError(string.Format(Resources.OnError, Resources.PayloadCorruptMessageForUsersAndAdmins));
                    return true;
                }

            }

            return false;
        }
        /// <summary>
        /// Shows an error.
        /// </summary>
        /// <param name="text">The error text.</param>
        /// <param name="e">The error ocurred.</param>
        /// <param name="title">The title for error message box.</param>
        /// <param name="silent">If set to <c>true</c> it will not show a message.</param>
        protected void ShowError(string text, System.Exception e, string title = null, bool silent = false)
        {
            // The title falls back to Title and then to DefaultErrorTitle. The log entry uses the
            // first two steps only, so it can carry a null title.
            title = title ?? Title;
            // Logged before the silent check, so silent errors still reach the log.
            Logger.Error(title, e);
            if (!silent)
            {

                // The separator is added only when there is text. Example: text "Save failed" with
                // exception message "Disk full" shows "Save failed:\n\nDisk full".
                if (!string.IsNullOrEmpty(text))
                    text += ":\n\n";
                var msg = text + (e != null ? e.Message : "");
                DialogService.ShowMessageBox(msg, title ?? DefaultErrorTitle, MessageBoxButton.OK, MessageBoxImage.Stop, this);
            }
        }
        /// <summary>
        /// Shows an error.
        /// </summary>
        /// <param name="text">The error text.</param>
        /// <param name="title">The title for error message box.</param>
        protected void ShowError(string text, string title = null)
        {
            // This overload shows a message but writes nothing to the log.
            title = title ?? Title;
            DialogService.ShowMessageBox(text, title ?? DefaultErrorTitle, MessageBoxButton.OK, MessageBoxImage.Stop, this);
        }



        #region IHelpAware Members
        /// <summary>
        /// Gets the value indicating whether the help can be provided in current context.
        /// </summary>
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
        /// Determines the whether <see cref="HelpCommand"/> can be executed.
        /// </summary>
        /// <param name="parameter">The command parameter.</param>
        /// <returns>
        /// If is possible to provide help in current context it will return <c>true</c>, otherwise, it will return <c>false</c>.
        /// </returns>
        public virtual bool CanExecuteHelp(object parameter)
        {
            // Help is enabled by the controller's rules, not by this item; the command parameter
            // is ignored.
            return NavigationController.CanNavigateTo(new NavigationCommandParameter(NavigationType.Help));
        }

        /// <summary>
        /// Executes the help.
        /// </summary>
        /// <param name="parameter">The command parameter.</param>
        public virtual void ExecuteHelp(object parameter)
        {
            // A fresh Help parameter is sent, so the controller's help lookup uses HelpParameter
            // and not the command argument.
            NavigationController.NavigateTo(new NavigationCommandParameter(NavigationType.Help));
        }

        /// <summary>
        /// Gets or sets the help context. Use this to define the context of the help.
        /// This value will be passed as command parameter when <see cref="HelpCommand"/> is executed.
        /// </summary>
        public object HelpParameter
        {
            get { return _helpParameter; }
            set
            {
                // Compared by reference; change notification fires only when a different object is
                // assigned.
                if (_helpParameter != value)
                {
                    _helpParameter = value;
                    OnPropertyChanged("HelpParameter");
                }
            }
        }
        #endregion
        #region INavigationItem Members
        /// <summary>
        /// Gets the global navigation command that this view model uses for navigation.
        /// </summary>
        public ICommand NavigationCommand
        {
            get
            {
                if (_navigationCommand == null)
                    _navigationCommand = new RelayCommand(p => ExecuteNavigation(p as NavigationCommandParameter),
                        p => CanExecuteNavigation(p as NavigationCommandParameter));
                return _navigationCommand;
            }
        }
       

        /// <summary>
        /// Determines whether navigation command can run with specified parameter.
        /// </summary>
        /// <param name="parameter">Navigation parameter. See <see cref="NavigationCommandParameter"/> for more information.</param>
        /// <returns><c>true</c> if navigation parameter is not null and condition specified in <see cref="NavigationController"/>.<see cref="IViewModelsNavigation.CanNavigateTo">
        /// CanNavigateTo</see> method is satisfied, <c>false</c> otherwise.</returns>
        public virtual bool CanExecuteNavigation(NavigationCommandParameter parameter)
        {
            // Guards the controller, which reads parameter.NavigationType without checking for
            // null.
            if (parameter == null)
                return false;
            return NavigationController.CanNavigateTo(parameter);
        }
        /// <summary>
        /// Executes the navigation command.
        /// </summary>
        /// <param name="parameter">The command parameter. See <see cref="NavigationCommandParameter"/> for more information</param>
        /// <remarks>The parameter passed is <see cref="NavigationCommandParameter"/> of specified <see cref="NavigationType"/> that is required to navigate.</remarks>
        public virtual void ExecuteNavigation(NavigationCommandParameter parameter)
        {
            NavigationController.NavigateTo(parameter);
        }

        #endregion
        #region INavigationItem2 Members
        /// <summary>
        /// Determines whether this instance can deactivate.
        /// </summary>
        /// <param name="parameter">Navigation parameter.</param>
        /// <returns>Always returns <c>true</c>.</returns>
        public virtual bool CanDeactivate(NavigationCommandParameter parameter)
        {
            // Subclasses override this to veto leaving the screen; the base never vetoes.
            return true;
        }

        #endregion
    }
}
