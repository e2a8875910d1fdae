/*
 * Builds the main window by creating the ManagersHelper for the given volume, opening the Quantus
 * connection, and wiring the dialog service and help data from the window's resources. It then
 * sets the login texts and the view model. On close, a Yes/No dialog can cancel. If closing
 * proceeds, an exit audit record is stored and the session and Quantus connection are shut down.
 * Device-disconnection domain events become messages shown on the UI thread.
 */
using Valvabex.Generics;
using Valvabex.Instruments.Ares.Properties;
using Valvabex.Instruments.Ares.Services;
using Valvabex.Instruments.Ares.ViewModels;
using Valvabex.UI.Controls;
using Valvabex.UI.ViewModels;
using Valvabex.UI.ViewModels.Dialogs;
using System.Windows;
using System.Windows.Input;
using log4net;
using System;
using System.ComponentModel;
using System.Linq;
using System.Text;
using Valvabex.Generics.Business;
using log4net.Repository;
using System.Windows.Controls;
using System.Windows.Data;
using System.Xml;
using Valvabex.Security;
using AppResources = Valvabex.Instruments.Ares.Properties.Resources;

namespace Valvabex.Instruments.Ares
{
	/// <summary>
	/// Interaction logic for MainWindow.xaml
	/// </summary>
	public partial class MainWindow : Window
	{
		private readonly ILog _logger = Log.Initialize();
		readonly ManagersHelper _managers;
		readonly IDialogService _dialogService;
		public MainWindow(string volumeName)
		{
			_logger.Info("Init comp window");
			InitializeComponent();
			_logger.Info("Init comp window - done");
			
			// The research flag given to the managers is the same -ruo check that picks the help
			// manual below.
			_managers = new ManagersHelper(volumeName, IsResearchModeEnabled);
			_managers.QuantusHelper.Open();
			string manualName = AppResources.OfflineHelp;
			_dialogService = Resources["dialogsProvider"] as IDialogService;
			ApolloDB.DialogService = _dialogService;
			var xmlDataProvider = Resources["helpProvider"] as XmlDataProvider;
			var xmlDoc = new XmlDocument();
			xmlDoc.LoadXml(AppResources.HelpData);
			xmlDataProvider.Document = xmlDoc;
			if (IsResearchModeEnabled) {
				manualName = "Maxwell CSC 48 Software User Manual RUO.pdf";
			}
			// The lookup delegate resolves help strings through the resource manager in
			// AppResources.Culture, the culture chosen at startup.
			_managers.HelpViewModel = new ResHelpViewModel(xmlDataProvider.Document,s => AppResources.ResourceManager.GetString(s, AppResources.Culture)) {UsersManual = manualName, LocalUsersManual = manualName, IsOnlineUsersManual = false};

			Valvabex.UI.Controls.LoginDialogService.PasswordChar = '#';
			Valvabex.UI.Controls.LoginDialogService.PasswordLabel = AppResources.LoginUIPasswordLabel;
			Valvabex.UI.Controls.LoginDialogService.UserNameLabel = AppResources.LoginUIUserNameLabel;
			Valvabex.UI.Controls.LoginDialogService.UserCommentLabel = AppResources.LoginUINotesLabel;

			var vm = new AresMainViewModel(_managers, _dialogService) ;
			vm.InitializationViewModel = new AresInitializationViewModel(_managers,_dialogService);
			DataContext = vm;
			// calculating window state depending on is device has touch input or not and correctness of Width/Height values
			if (!Double.IsInfinity(Width) &&
				(SystemParameters.PrimaryScreenHeight * 0.9 < Height ||
				SystemParameters.PrimaryScreenWidth * 0.9 < Width))
			{
				// For example, on a 1080-pixel-high screen the limit is 972, so a Height of 1000
				// maximizes the window. An infinite Width skips this test.
				WindowState = WindowState.Maximized;
			}
			else
			{
				// Windows that fit on screen are maximized only when a touch device is present.
				WindowState = HasTouchInput ? WindowState.Maximized : WindowState.Normal;
			}

			DomainEvents.Register<DeviceDisconnectedDomainEvent>(OnProcessDeviceDisconnectedDomainEvent);
		}

		public bool HasTouchInput
		{
			get
			{
				// Returns on the first device of type Touch; tablets with only other device types
				// give false.
				foreach (TabletDevice tablet in Tablet.TabletDevices)
				{
					if (tablet.Type == TabletDeviceType.Touch)
						return true;
				}

				return false;
			}
		}

		public static bool IsResearchModeEnabled
		{
			get
			{
				// The process arguments are read on every call. The match is exact per argument
				// but ignores case, so "-RUO" counts and "-ruo=1" does not.
				var args = Environment.GetCommandLineArgs();
				return (args.Count(p => p.ToLower() == "-ruo") > 0);
			}
		}

		protected override void OnClosing(CancelEventArgs e)
		{
			// The base call raises the Closing event first, so a cancel set by its handlers is
			// already in e when checked below.
			base.OnClosing(e);
			if (!e.Cancel)
			{
				try
				{
					var auditRecord = new AuditRecord()
					{
						ID = Guid.NewGuid(),
						Identity = new Identity(),
						Operation = AppResources.ApplicationExit,
						Message = AppResources.ApplicationExitMessage
					};
					_managers.StorageHelper.StoreObject(auditRecord, _managers.AuditScopeID, auditRecord.ToString());
					_logger.Info(auditRecord.ToString());
				}
				catch (Exception exc)
				{
					_logger.Error("Failed to create audit record", exc);
					Tools.ShowMessage(_dialogService, exc.Message, AppResources.ApplicationExit, MessageBoxImage.Hand);
				}

				// This has its own try so an audit failure does not skip session termination; if
				// TerminateSession throws, QuantusHelper.Close is skipped.
				try
				{
					_managers.TerminateSession();
					_managers.QuantusHelper.Close();
				}
				catch (Exception exc)
				{
					_logger.Error("Failed to terminate session", exc);
					Tools.ShowMessage(_dialogService, exc.Message, AppResources.ApplicationExit, MessageBoxImage.Hand);
				}
			}
		}

		private void Window_Closing(object sender, CancelEventArgs e)
		{
			// The window stays open unless the user picks Yes. DataContext is passed as the owning
			// view model, or null if it is not an ItemViewModel.
			e.Cancel = !_dialogService.ShowYesNoMessageBox(AppResources.ExitMessage, AresMainViewModel.ApplicationName, MessageBoxImage.Exclamation, AppResources.YesButtonText, AppResources.NoButtonText, DataContext as ItemViewModel);
		}

		private void OnProcessDeviceDisconnectedDomainEvent(DeviceDisconnectedDomainEvent evt)
		{
			// BeginInvoke queues the message on the application dispatcher, so it is shown on the
			// UI thread, and the code raising the event does not wait for the dialog.
			Application.Current.Dispatcher.BeginInvoke(new Action(() =>
			{
				Tools.ShowMessage(_dialogService, evt.Reason, AppResources.AppNameClinical, MessageBoxImage.Exclamation);
			}));
		}
	}
}
