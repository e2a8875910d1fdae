/*
 * Starts the application by applying the culture, claiming a single-instance lock, installing
 * global error handlers, reading simulator and volume switches, and then opening the main window.
 * Most switches go through Args, but -simquantusui and -quantus are matched as exact,
 * case-sensitive entries of the raw argument array. Unhandled exceptions from both the dispatcher
 * and the app domain end in ShowUnhandeledException.
 */
using Valvabex.Generics;
using Valvabex.Instruments.Ares.Properties;
using Valvabex.Instruments.Ares.Services;
using System;
using System.Linq;
using System.Globalization;
using System.Threading;
using System.Windows;
using System.Windows.Media.Animation;
using System.Windows.Threading;
using log4net;
using Valvabex.Generics.Business;
using AppResources = Valvabex.Instruments.Ares.Properties.Resources;

namespace Valvabex.Instruments.Ares
{
	/// <summary>
	/// Interaction logic for App.xaml
	/// </summary>
	public partial class App : Application
	{
		const string CommandLineArgSimulator = "-sim";
		const string CommandLineArgDisableQuantusSimulator = "-quantus";
		const string CommandLineArgQuantusUISimulator = "-simquantusui";
		const string CommandLineArgVolume = "-vol";
		const string CommandLineArgCulture = "-culture";

		readonly ILog m_logger = Log.Initialize();

		protected override void OnStartup(StartupEventArgs e)
		{
			Args args = new Args(e.Args);
			// A -culture value such as "de-DE" sets both thread cultures and the resource culture.
			// An invalid name throws, is reported and logged, and leaves the cultures unchanged,
			// with AppResources.Culture not assigned.
			if (args.IsSetWithValue(CommandLineArgCulture))
			{
				try
				{
					var culture = new System.Globalization.CultureInfo(args[CommandLineArgCulture]);
					Thread.CurrentThread.CurrentUICulture = Thread.CurrentThread.CurrentCulture = culture;
					AppResources.Culture = culture;
				}
				catch(Exception ex)
				{
					MessageBox.Show(ex.Message, "Localization error");
					m_logger.Error("Localization error", ex);
				}
			}
			else
			{
				// Without the switch, the UI culture is made equal to the current formatting
				// culture, so resources follow the regional setting.
				var culture = Thread.CurrentThread.CurrentUICulture = Thread.CurrentThread.CurrentCulture;
				AppResources.Culture = culture;
			}
			
			try
			{
				// If this call throws, startup stops with exit code 1 before any error handler or
				// window is set up.
				Valvabex.Generics.Utilities.ObtainUniqueOwnership("AresCSC48", 3);
			}
			catch (Exception exp)
			{
				MessageBox.Show(AppResources.ApplicationRunningMessage);
				m_logger.Error("ObtainUniqueOwnership failure", exp);
				Application.Current.Shutdown(1);
				return;
			}
			
			m_logger.InfoFormat("setting up exception handler");
			Application.Current.DispatcherUnhandledException += new DispatcherUnhandledExceptionEventHandler(Current_DispatcherUnhandledException);
			AppDomain.CurrentDomain.UnhandledException += CurrentDomain_UnhandledException;
			
			m_logger.InfoFormat("override animation");
			Timeline.DesiredFrameRateProperty.OverrideMetadata(typeof(Timeline), new FrameworkPropertyMetadata { DefaultValue = 120 });
			
			ManagersHelper.IsSimulator = args.IsSet(CommandLineArgSimulator);
			if (ManagersHelper.IsSimulator)
			{
				// Simulator mode implies the Quantus simulator; the -quantus check below runs
				// later and can switch it back off.
				ManagersHelper.IsQuantusSimulator = true;
			}
			var volumeName = AresConstants.VolumeName;
			if (args.IsSetWithValue(CommandLineArgVolume))
				volumeName = args[CommandLineArgVolume];
			if (e.Args.Length != 0)
			{
				ManagersHelper.IsQuantusUISimulator = e.Args.Contains(CommandLineArgQuantusUISimulator);
				if (e.Args.Contains(CommandLineArgDisableQuantusSimulator))
				{
					ManagersHelper.IsQuantusSimulator = false;
				}
			}
			
			m_logger.InfoFormat("creating main window");
			var mainWindow = new MainWindow(volumeName);
			mainWindow.Show();
			base.OnStartup(e);
		}

		void CurrentDomain_UnhandledException(object sender, UnhandledExceptionEventArgs e)
		{
			// ExceptionObject need not be an Exception; in that case null is passed and an empty
			// message is shown.
			var exception = e.ExceptionObject as Exception;
			ShowUnhandeledException(exception);
		}

		void Current_DispatcherUnhandledException(object sender, DispatcherUnhandledExceptionEventArgs e)
		{
			// Marking the exception handled stops WPF from ending the process itself, so
			// ShowUnhandeledException decides whether to exit.
			e.Handled = true;
			ShowUnhandeledException(e.Exception);
		}

		private void ShowUnhandeledException(Exception e)
		{
			string message = string.Empty;
			if (e != null)
			{
				message = string.Format(AppResources.UnknownErrorMessage, e.Message + (e.InnerException != null ? "\n" + e.InnerException.Message : null));
			}
			
			m_logger.Error(message, e);
			MessageBox.Show(message, AppResources.ApplicationErrorTitle, MessageBoxButton.OK, MessageBoxImage.Hand);
			// This is a substring test on the whole command line, so any argument containing
			// "-debug" keeps the process alive.
			if (!Environment.CommandLine.Contains("-debug"))
				Environment.Exit(1);
		}
	}
}
