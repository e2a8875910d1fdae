using System;
using System.Windows;
using Valvabex.UI.ViewModels.Dialogs;
using Valvabex.UI.ViewModels;
using System.Windows.Input;
using System.Windows.Media.Animation;
using Valvabex.UI.Common;
using Valvabex.Instruments.DataLogger.ViewModels;

namespace Valvabex.Instruments.DataLogger
{
    public partial class MainWindow : Window
    {
        private IDialogService _dialogService;
        private DataLoggerNavigationController _navigator;
        private bool _isInitialized = false;

        public MainWindow()
        {
            InitializeComponent();
            // Initialization waits for Loaded, when the window's content has been loaded.
            this.Loaded += (s, e) => Initialize();
        }

        /// <summary>
        /// Joins the window to its view models once: the dialog service, the main view model with its
        /// navigation controller (which updates the navigation bar's status image), and the log view
        /// as the home screen, which opens the fluorometer's parser when it is shown.
        /// </summary>
        private void Initialize()
        {
            if (_isInitialized)
                return;
            _isInitialized = true;

            _dialogService = new DialogsProvider();
            var mainViewModel = new MainWindowViewModel(_dialogService);
            _navigator = (DataLoggerNavigationController)mainViewModel.NavigationController;
            _navigator.NavigationBar = navigationBar;
            _navigator.HomeViewModel = new LogViewModel(_navigator, _dialogService);
            DataContext = mainViewModel;
            _navigator.NavigateTo(new NavigationCommandParameter(NavigationType.Home));
            mainViewModel.IsInstrumentInitialized = true;
        }

        /// <summary>
        /// Whether the windows properly has touch input. There might be gesture support without touch input.
        /// </summary>
        public bool HasTouchInput
        {
            get
            {
                // True only if some tablet device reports itself as Touch; a stylus-only digitizer
                // gives false.
                foreach (TabletDevice device in Tablet.TabletDevices)
                {
                    if (device.Type == TabletDeviceType.Touch)
                        return true;
                }

                return false;
            }
        }

        protected override void OnClosing(System.ComponentModel.CancelEventArgs e)
        {
            base.OnClosing(e);
        }

        /// <summary>
        /// Closing handler wired in XAML. Answering No sets Cancel and keeps the window open; Yes
        /// lets it close. _dialogService must be assigned before the window can be closed.
        /// </summary>
        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            string caption = Valvabex.Instruments.DataLogger.Properties.Resources.ExitQuestionText;
            string title = Valvabex.Instruments.DataLogger.Properties.Resources.AppName;

            MessageBoxResult messageBoxResult = _dialogService.ShowMessageBox(caption, title, MessageBoxButton.YesNo, MessageBoxImage.Exclamation, this.DataContext as ItemViewModel);

            e.Cancel = (messageBoxResult == MessageBoxResult.No);
        }
    }
}
