/*
 * Starts the WPF application as a single instance, installs global exception handlers and opens
 * the main window. If another process with the same name is running, it shows a message and shuts
 * down. Otherwise it hooks UI-thread and app-domain unhandled-exception events, raises the default
 * animation frame rate and shows MainWindow. Both handlers go through one method that logs the
 * error, shows a dialog and ends the process with exit code 1.
 */
namespace Valvabex.Instruments.DataLogger {
    using System;
    using System.Windows;
    using System.Windows.Threading;

    using log4net;
    using Valvabex.Generics;
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App : System.Windows.Application {

        private readonly ILog m_logger;

        public App() {
            // The logger is created in the constructor, so it exists before OnStartup installs the
            // handlers that write to it.
            m_logger = Log.Initialize();
        }

        protected override void OnStartup(StartupEventArgs e) {
            string processName = System.Diagnostics.Process.GetCurrentProcess().ProcessName;
            // The list includes the current process, so a length above 1 means another instance
            // with this name is already running.
            System.Diagnostics.Process[] p = System.Diagnostics.Process.GetProcessesByName(processName);

            if (p.Length > 1) {
                MessageBox.Show("Application already running");
                Shutdown();
            } else {
                Application.Current.DispatcherUnhandledException += new System.Windows.Threading.DispatcherUnhandledExceptionEventHandler(Current_DispatcherUnhandledException);

                AppDomain.CurrentDomain.UnhandledException += new UnhandledExceptionEventHandler(CurrentDomain_UnhandledException);

                // Overriding the metadata sets 120 as the default for every Timeline that does not
                // set its own DesiredFrameRate.
                System.Windows.Media.Animation.Timeline.DesiredFrameRateProperty.OverrideMetadata(typeof(System.Windows.Media.Animation.Timeline), new FrameworkPropertyMetadata { DefaultValue = 120 });
                var window = new MainWindow();
                window.Show();

                base.OnStartup(e);
            }

       }

        void CurrentDomain_UnhandledException(object sender, UnhandledExceptionEventArgs e) {
            Exception ex = e.ExceptionObject as Exception;
            this.ShowUnhandeledException(ex);
        }

        void Current_DispatcherUnhandledException(object sender, System.Windows.Threading.DispatcherUnhandledExceptionEventArgs e) {
            // Marking the exception handled stops WPF's default crash handling, and
            // ShowUnhandeledException then exits the process itself.
            e.Handled = true;
            this.ShowUnhandeledException(e.Exception);
        }

        void ShowUnhandeledException(Exception e) {
            string message = string.Empty;

            // If the exception object is not an Exception, the cast leaves it null, and an empty
            // message is still logged and shown before exit.
            if (e != null) {
                message = string.Format(
                    "An unknown error occurred.\n\nThe application will exit\n\n{0}",
                    e.Message + (e.InnerException != null ? "\n" + e.InnerException.Message : null));

            }

            m_logger.Error(message, e);

            MessageBox.Show(
                message,
                "Application Error",
                MessageBoxButton.OK, MessageBoxImage.Error);
            Environment.Exit(1);
        }
    }
}
