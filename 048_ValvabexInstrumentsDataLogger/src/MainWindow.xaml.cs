using System;
using System.Windows;
using Valvabex.UI.ViewModels.Dialogs;
using Valvabex.UI.ViewModels;
using System.Windows.Input;
using System.Windows.Media.Animation;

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
