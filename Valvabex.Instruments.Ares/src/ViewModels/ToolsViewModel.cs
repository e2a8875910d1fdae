/*
 * Provides the tools page's navigation commands and two settings dialogs. ToolsViewModel turns
 * string command parameters into AresView or ExportType values, opens child pages or Portal
 * screens through the navigation controller, and shows the about and export-folder dialogs.
 * SetupViewModel copies flags out of three settings groups in Load and writes them back in Save,
 * then persists them and adds an audit record. SystemSettingsViewModel writes the instrument name
 * by running a small IronPython protocol, then audits and reloads the product only if that run
 * succeeds.
 */
namespace Valvabex.Instruments.Ares.ViewModels
{
    using System.Windows.Input;
    using Valvabex.Instruments.Ares.Properties;
    using Valvabex.Instruments.Ares.Services;
    using Valvabex.Portal.UI.ViewModels;
    using Valvabex.UI.ViewModels;
    using Valvabex.UI.ViewModels.Dialogs;

    /// <summary>
    /// The tools (settings) page: the entries to the administrator tools, methods, service
    /// scripts, audit records, options, reports, export folder, Portal and help/about.
    /// </summary>
    public class ToolsViewModel : AresViewModelBase
    {
        RelayCommand _openPageCommand;
        RelayCommand _aboutCommand;
        RelayCommand _exportSettingsCommand;
        RelayCommand _openPortalScreenCommand;

        public ToolsViewModel(IViewModelsNavigation navigationController, IDialogService dialogService, ManagersHelper managers)
            : base(navigationController, dialogService, managers)
        {
            Title = Resources.OptionsTitle;
        }

        /// <summary>Opens the page named by an AresView (AdminsitratorPage, MethodsPage, ServicePage, AuditRecordsPage, OptionsPage, ReportsPage, PortalPage).</summary>
        public ICommand OpenPageCommand
        {
            get
            {
                if (_openPageCommand == null)
                    _openPageCommand = new RelayCommand(p => NavigationController.NavigateTo(ToParameter(p)), p => NavigationController.CanNavigateTo(ToParameter(p)));
                return _openPageCommand;
            }
        }

        static AresNavigationParameter ToParameter(object p)
        {
            AresView view;
            // If the string does not parse, view keeps default(AresView), the enum's zero value,
            // and that page is what gets checked and opened.
            System.Enum.TryParse(p as string ?? string.Empty, out view);
            return new AresNavigationParameter(view, NavigationType.Child);
        }

        /// <summary>
        /// Opens a Portal screen (the Portal UI view model's class name, e.g.
        /// PortalConcentrationViewModel) inside the application's Portal page.
        /// </summary>
        public ICommand OpenPortalScreenCommand
        {
            get
            {
                if (_openPortalScreenCommand == null)
                    _openPortalScreenCommand = new RelayCommand(p =>
                    {
                        // The parameter must be a class name in the Portal UI view model
                        // namespace. For an unknown name GetType returns null, and CreateInstance
                        // then throws.
                        var type = typeof(PortalHomeViewModel).Assembly.GetType("Valvabex.Portal.UI.ViewModels." + p);
                        // The screen type must have a constructor that takes the navigation
                        // controller and the dialog service, and it must derive from
                        // PortalViewModelBase.
                        var screen = (PortalViewModelBase)System.Activator.CreateInstance(type, NavigationController, DialogService);
                        NavigationController.NavigateTo(new AresNavigationParameter(AresView.PortalPage, NavigationType.Child) { ViewModel = new AresPortalViewModel(NavigationController, DialogService, Managers, screen) });
                    }, p => NavigationController.CanNavigateTo(new AresNavigationParameter(AresView.PortalPage, NavigationType.Child)));
                return _openPortalScreenCommand;
            }
        }

        public ICommand AboutCommand
        {
            get
            {
                if (_aboutCommand == null)
                    _aboutCommand = new RelayCommand(p =>
                    {
                        var vm = new HelpAboutViewModel(NavigationController, DialogService, Managers);
                        // The about dialog opens with Idle status, and this page is passed as its
                        // owner.
                        DialogService.DisplayDialogBox(DialogStatus.Idle, vm.Title, vm, false, this);
                    });
                return _aboutCommand;
            }
        }

        /// <summary>Sets one of the export folders (ExportType given as its name).</summary>
        public ICommand ExportSettingsCommand
        {
            get
            {
                if (_exportSettingsCommand == null)
                    _exportSettingsCommand = new RelayCommand(p =>
                    {
                        ExportType type;
                        // As in ToParameter, a string that does not parse leaves type at
                        // ExportType's zero value, so that folder's dialog is opened.
                        System.Enum.TryParse(p as string ?? string.Empty, out type);
                        var vm = new ExportSettingsViewModel(NavigationController, DialogService, Managers, type);
                        DialogService.DisplayDialogBox(DialogStatus.Idle, vm.Title, vm, false, this);
                    });
                return _exportSettingsCommand;
            }
        }
    }

    /// <summary>
    /// Options: expired kits, result deletion, aborted runs, vision system and the run-end
    /// e-mails; saved to storage with an audit record.
    /// </summary>
    public class SetupViewModel : AresSettingsDialogViewModelBase
    {
        public SetupViewModel(IViewModelsNavigation navigationController, IDialogService dialogService, ManagersHelper managers)
            : base(navigationController, dialogService, managers)
        {
            Title = Resources.OptionsTitle;
        }

        public bool AllowExpiredKits { get; set; }
        public bool AllowResultDeletion { get; set; }
        public bool SaveAbortedRuns { get; set; }
        public bool AllowVisionSystem { get; set; }
        public bool EmailOnCompleted { get; set; }
        public bool EmailOnAborted { get; set; }

        public override void Load()
        {
            // The six dialog flags come from three separate settings groups: setup, vision system
            // and notification.
            var settings = Managers.SettingsHelper;
            AllowExpiredKits = settings.SetupSettings.AllowExpiredKits;
            AllowResultDeletion = settings.SetupSettings.AllowResultDeletion;
            SaveAbortedRuns = settings.SetupSettings.SaveAbortedRuns;
            AllowVisionSystem = settings.VisionSystemSettings.AllowVisionSystem;
            EmailOnCompleted = settings.NotificationSettings.AllowCompleteExtractionEmailNotification;
            EmailOnAborted = settings.NotificationSettings.AllowAbortedExtractionEmailNotification;
        }

        public override void Save()
        {
            var settings = Managers.SettingsHelper;
            // The shared settings objects are changed before persisting. If settings.Save throws,
            // they keep the new values, an error is shown and no audit record is written.
            settings.SetupSettings.AllowExpiredKits = AllowExpiredKits;
            settings.SetupSettings.AllowResultDeletion = AllowResultDeletion;
            settings.SetupSettings.SaveAbortedRuns = SaveAbortedRuns;
            settings.VisionSystemSettings.AllowVisionSystem = AllowVisionSystem;
            settings.NotificationSettings.AllowCompleteExtractionEmailNotification = EmailOnCompleted;
            settings.NotificationSettings.AllowAbortedExtractionEmailNotification = EmailOnAborted;
            try
            {
                settings.Save();
                // The audit detail lists the flags as name=value pairs, for example
                // "AllowExpiredKits=True AllowResultDeletion=False SaveAbortedRuns=True
                // AllowVisionSystem=False".
                CreateAuditRecord(Resources.OptionsTitle, string.Format("AllowExpiredKits={0} AllowResultDeletion={1} SaveAbortedRuns={2} AllowVisionSystem={3}", AllowExpiredKits, AllowResultDeletion, SaveAbortedRuns, AllowVisionSystem));
            }
            catch (System.Exception ex)
            {
                ShowError(Resources.FailedToStoreSettings, ex);
            }
        }
    }

    /// <summary>The instrument's name, written to the instrument by a code protocol.</summary>
    public class SystemSettingsViewModel : AresSettingsDialogViewModelBase
    {
        public SystemSettingsViewModel(IViewModelsNavigation navigationController, IDialogService dialogService, ManagersHelper managers)
            : base(navigationController, dialogService, managers)
        {
            Title = Resources.HelpAboutInstrumentNameLabel;
        }

        public string InstrumentName { get; set; }

        public override bool HasErrors()
        {
            // A null, empty or whitespace-only name counts as an error.
            return string.IsNullOrWhiteSpace(InstrumentName);
        }

        public override void Save()
        {
            // The script reads the name from InstrumentNameVar instead of having it written into
            // the code text. The parameter added below must keep that exact name.
            var protocol = (Valvabex.Protocols.Protocol)Valvabex.Protocols.ProtocolFactory.GetFromCode("SetInstrumentName", "Writes the instrument name",
                "Runtime.Instrument.Diagnostics.InstrumentName = InstrumentNameVar", Valvabex.Protocols.ProtocolType.IronPython);
            protocol.MetaData.Execution.RequiredParameters.Add(new Valvabex.Generics.Parameter { Name = "InstrumentNameVar", Value = InstrumentName });
            Valvabex.Results.Result result;
            // The audit record and the product reload happen only when RunProtocolNoAbort reports
            // success. A failed run leaves no audit record.
            if (RunProtocolNoAbort(protocol, Resources.LoadingSettingsMessage, out result))
            {
                CreateAuditRecord(Resources.HelpAboutInstrumentNameLabel, InstrumentName);
                ReloadProduct();
            }
        }
    }
}
