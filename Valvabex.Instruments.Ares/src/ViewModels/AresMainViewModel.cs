/*
 * Runs the main window from start-up to the home page. AresMainViewModel builds the navigation
 * controller first; once the window assigns an AresInitializationViewModel, that screen gets the
 * controller, becomes current, and sets IsInstrumentInitialized when it raises Completed. The
 * initialization screen connects the managers on its first activation, then opens a session and
 * raises Completed, or shows the error and shuts the application down. NavigateCommand stays
 * disabled until IsInstrumentInitialized is true, and OnInstrumentInitialized installs the method
 * list as home.
 */
namespace Valvabex.Instruments.Ares.ViewModels
{
    using System;
    using System.ComponentModel;
    using System.Windows;
    using System.Windows.Input;
    using Valvabex.Instruments.Ares.Properties;
    using Valvabex.Instruments.Ares.Services;
    using Valvabex.UI.ViewModels;
    using Valvabex.UI.ViewModels.Dialogs;

    /// <summary>
    /// The main window's view model: owns the navigation controller, shows the initialization
    /// screen first and the method list (home) once the instrument is connected.
    /// </summary>
    public class AresMainViewModel : MainViewModel
    {
        readonly ManagersHelper _managers;
        readonly IDialogService _dialogService;
        AresInitializationViewModel _initializationViewModel;
        RelayCommand _navigateCommand;

        public AresMainViewModel(ManagersHelper managers, IDialogService dialogService)
        {
            _managers = managers;
            _dialogService = dialogService;
            ApplicationName = Resources.AppNameClinical;
            Title = ApplicationName;
            // The controller gets this view model and the shared managers, so it exists before any
            // screen, including the initialization screen, is assigned.
            NavigationController = new AresNavigationController(this, dialogService, managers.HelpViewModel, managers);
        }

        public AresNavigationController NavigationController { get; private set; }

        public ManagersHelper Managers
        {
            get { return _managers; }
        }

        /// <summary>Set by the main window; becomes the current screen and starts connecting.</summary>
        public AresInitializationViewModel InitializationViewModel
        {
            get { return _initializationViewModel; }
            set
            {
                _initializationViewModel = value;
                // The initialization screen is built with a null controller (see its constructor),
                // so it receives this one here before it becomes current.
                value.NavigationController = NavigationController;
                // Every assignment subscribes another handler, even when the same instance is
                // assigned again.
                value.Completed += (s, e) => IsInstrumentInitialized = true;
                CurrentViewModel = value;
            }
        }

        /// <summary>Navigates to a page given as an AresView name (header buttons).</summary>
        public ICommand NavigateCommand
        {
            get
            {
                // Created on first read; CanExecute rejects every parameter until
                // IsInstrumentInitialized is true.
                if (_navigateCommand == null)
                    _navigateCommand = new RelayCommand(p => NavigationController.NavigateTo(ToParameter(p)), p => IsInstrumentInitialized && NavigationController.CanNavigateTo(ToParameter(p)));
                return _navigateCommand;
            }
        }

        /// <summary>
        /// A parameter that is already a NavigationCommandParameter passes through unchanged. A
        /// string naming an AresView gives a Child navigation to that view, and anything else, such
        /// as null or an unparsable string, falls back to Home.
        /// </summary>
        static NavigationCommandParameter ToParameter(object p)
        {
            var parameter = p as NavigationCommandParameter;
            if (parameter != null)
                return parameter;
            AresView view;
            // This Enum.TryParse overload is case-sensitive and also accepts numeric strings.
            if (p is string && Enum.TryParse((string)p, out view))
                return new AresNavigationParameter(view, NavigationType.Child);
            return new AresNavigationParameter(NavigationType.Home);
        }

        /// <summary>The method list is the home page.</summary>
        protected override void OnInstrumentInitialized()
        {
            // A new method list is built each time this runs, sharing the same controller, dialog
            // service and managers.
            var home = new SelectProtocolViewModel(NavigationController, _dialogService, _managers);
            NavigationController.HomeViewModel = home;
            NavigationController.NavigateTo(new AresNavigationParameter(NavigationType.Home));
        }
    }

    /// <summary>
    /// The start-up screen: connects to storage and accounts (ManagersHelper.ConnectAsync),
    /// opens the session with the instrument, and reports progress; a failure ends the program.
    /// </summary>
    public class AresInitializationViewModel : AresViewModelBase
    {
        string _message;
        bool _started;

        public AresInitializationViewModel(ManagersHelper managers, IDialogService dialogService)
            : base(null, dialogService, managers)
        {
            Title = Resources.LoadingMessage;
        }

        public event EventHandler Completed;

        public string Message
        {
            get { return _message; }
            private set { _message = value; OnPropertyChanged(); }
        }

        protected override void OnActivated()
        {
            base.OnActivated();
            // _started keeps later activations from connecting a second time.
            if (!_started)
            {
                _started = true;
                Start();
            }
        }

        public void Start()
        {
            // Warnings raised during initialization appear as message boxes, and progress text
            // goes into Message for the screen to show.
            Managers.InitializationWarningCallback = m => Tools.ShowMessage(DialogService, m, Resources.Warning, MessageBoxImage.Warning);
            Managers.ProgressChanged += (s, e) => Message = e.ProgressMessage;
            Managers.ConnectCompleted += OnConnectCompleted;
            Managers.ConnectAsync();
        }

        void OnConnectCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            if (e.Error != null)
            {
                Tools.ShowMessage(DialogService, e.Error.Message, Resources.ApplicationErrorTitle, MessageBoxImage.Hand);
                // Exit code 1; the return keeps Completed from being raised after a failed
                // connection.
                Application.Current.Shutdown(1);
                return;
            }
            // Its result is not checked, so Completed is raised whether or not a session opened.
            CreateSessionIfNeeded();
            Completed?.Invoke(this, EventArgs.Empty);
        }
    }
}
