namespace Valvabex.Instruments.Ares.ViewModels
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.IO;
    using System.Linq;
    using System.Windows;
    using System.Windows.Input;
    using Valvabex.ClientCore;
    using Valvabex.Generics;
    using Valvabex.Generics.Business;
    using Valvabex.Generics.Extensions;
    using Valvabex.Security;
    using Valvabex.Instruments.Ares.Properties;
    using Valvabex.Instruments.Ares.Services;
    using Valvabex.Protocols;
    using Valvabex.UI.Controls;
    using Valvabex.UI.ViewModels;
    using Valvabex.UI.ViewModels.Dialogs;
    using Result = Valvabex.Results.Result;

    /// <summary>
    /// Base of the application's screens: a navigation item that carries the application's
    /// managers (session, storage, settings) in place of Valvabex.UI.ViewModels.Common's instrument view model
    /// (InstrumentNavigationItemViewModel), with the instrument actions the screens share.
    /// </summary>
    public class AresViewModelBase : NavigationItemViewModel
    {
        private RelayCommand _openKeyboardCommand;

        public AresViewModelBase(IViewModelsNavigation navigationController, IDialogService dialogService, ManagersHelper managers)
            : base(navigationController, dialogService)
        {
            Managers = managers;
        }

        public ManagersHelper Managers { get; private set; }

        protected StorageHelper Storage
        {
            get { return Managers.StorageHelper; }
        }

        public bool HardwareIsBusy
        {
            get { return Managers.IsInstrumentBusy; }
        }

        public bool IsResearchModeEnabled
        {
            get { return Managers.IsResearchModeEnabled; }
        }

        /// <summary>Sample tracking through the Portal database is switched on in the settings.</summary>
        public bool IsPortalEnabled
        {
            get { return Managers.SettingsHelper.InterconnectSoftwareSettings != null && Managers.SettingsHelper.InterconnectSoftwareSettings.IsEnabledSampleTracking; }
        }

        protected bool IsLastPortalUpdateFailed
        {
            get { return ApolloDB.IsLastPortalUpdateFailed; }
        }

        public string StatusMessage
        {
            get { return Managers.StatusMessage; }
            set { Managers.StatusMessage = value; OnPropertyChanged("StatusMessage"); }
        }

        #region Keyboard

        /// <summary>
        /// Bound as the Command of the screens' KbdTextBox fields (which pass themselves as the
        /// parameter): opens the virtual keyboard and hands the typed text back.
        /// </summary>
        public ICommand OpenKeyboardCommand
        {
            get
            {
                if (_openKeyboardCommand == null)
                    _openKeyboardCommand = new RelayCommand(p => OpenKeyboard(p), p => CanOpenKeyboard(p));
                return _openKeyboardCommand;
            }
        }

        protected virtual bool CanOpenKeyboard(object parameter)
        {
            return true;
        }

        protected virtual void OpenKeyboard(object parameter)
        {
            var textBox = parameter as KbdTextBox;
            if (textBox == null)
                return;
            var keyboard = new KbdDialogService();
            keyboard.Show(textBox, result =>
            {
                if (result.Result == true)
                {
                    textBox.Text = keyboard.Text;
                    OnKeyboardInput(keyboard.PropertyName, keyboard.Text);
                }
            });
        }

        /// <summary>Called with the text the keyboard returned for the named field.</summary>
        protected virtual void OnKeyboardInput(string propertyName, string input)
        {
        }

        #endregion

        #region Audit, storage and export

        /// <summary>Stores an audit record under the global audit scope.</summary>
        public void CreateAuditRecord(string operation, string message, AuditItemOperationResult result = AuditItemOperationResult.Success)
        {
            var auditRecord = new AuditRecord
            {
                ID = Guid.NewGuid(),
                Identity = new Identity(),
                Operation = operation,
                Message = message,
                Result = result
            };
            Storage.StoreObject(auditRecord, Managers.AuditScopeID, auditRecord.ToString());
            Logger.Info(auditRecord.ToString());
        }

        /// <summary>Stores a run report (and its result) under the instrument install.</summary>
        protected void StoreReport(IIdentifiableName report, Result result = null)
        {
            if (result != null)
                Storage.StoreObject(result, Managers.InstallID, report.Name);
            Storage.StoreObject(report, Managers.InstallID, report.Name);
        }

        /// <summary>
        /// Exports a stored object through the Result Manager's exporter of that name
        /// ("Pdf", "Excel", "Tsv") and writes the file under the name the exporter gives it into
        /// the auto-export folder, or into the default export folder when that one is missing;
        /// returns the file written.
        /// </summary>
        public string ExportToFile(string exporterName, Guid typeID, Guid objectID)
        {
            var exporterID = GuidFactory.FromString(typeof(Valvabex.Results.ExporterMetadata), exporterName);
            var client = new Valvabex.ResultManager.Client();
            client.Connect();
            try
            {
                var data = client.Export(Managers.Product, exporterID, typeID, objectID);
                string fileName = GetExportFileName(Managers.SettingsHelper.ExportSettings, data.Name);
                File.WriteAllBytes(fileName, data.Data);
                return fileName;
            }
            finally
            {
                client.Disconnect();
            }
        }

        public static string GetExportFileName(AresExportSettings settings, string name)
        {
            string folder = settings.AutoExportPath;
            if (string.IsNullOrEmpty(folder) || !Directory.Exists(folder))
            {
                folder = settings.AresDefaultExportFolder;
                Directory.CreateDirectory(folder);
            }
            return Path.Combine(folder, name.ToSafeFilename());
        }

        #endregion

        #region Session and protocols

        protected void ReloadProduct()
        {
            try
            {
                Managers.ReloadProduct();
            }
            catch (Exception ex)
            {
                ShowError(Resources.LoadingAbortedMessage, ex);
            }
        }

        /// <summary>
        /// Returns true at once when a session is open; otherwise opens one behind a busy dialog.
        /// The caller's context is logged.
        /// </summary>
        public bool CreateSessionIfNeeded(string defaultSampleID = "", bool resetLastSampleIDtoDefault = true, bool silent = false)
        {
            if (Managers.SessionID != Guid.Empty)
                return true;
            Logger.InfoFormat("Creating session ({0})", defaultSampleID);
            Exception error = null;
            var worker = new BackgroundWorker();
            worker.DoWork += (s, e) => Managers.CreateSession();
            worker.RunWorkerCompleted += (s, e) => { DialogService.CloseBusyIndicator(); error = e.Error; };
            worker.RunWorkerAsync();
            DialogService.DisplayDialogBox(DialogStatus.Busy, "", Resources.LoadingMessage, true);
            if (error != null)
            {
                if (!silent)
                    ShowError(error.Message, error);
                return false;
            }
            return Managers.SessionID != Guid.Empty;
        }

        protected bool TryRetrieveProtocol(string name, out Protocol protocol, Guid? parentID = null)
        {
            protocol = null;
            try
            {
                protocol = Storage.RetrieveObjectByName<Protocol>(name, parentID ?? Managers.InstallID);
                return protocol != null;
            }
            catch (Exception ex)
            {
                ShowError(Resources.RetrieveProtocolErrorMessage, ex);
                return false;
            }
        }

        /// <summary>The instrument runs only protocols of its own product.</summary>
        protected bool Supports(Protocol protocol)
        {
            if (protocol == null)
                return false;
            var supported = protocol.MetaData.Versioning.SupportedIDList;
            return Managers.Product == null || supported == null || supported.Count == 0 || supported.Contains(Managers.Product.ID);
        }

        /// <summary>
        /// Shows the running dialog for the protocol and runs it; returns the view model once the
        /// run has ended (its RunInfo holds the outcome), or null when no session could be opened.
        /// </summary>
        protected MethodRunningViewModel RunProtocol(Protocol protocol, string description)
        {
            if (!CreateSessionIfNeeded())
                return null;
            var vm = new MethodRunningViewModel(protocol, NavigationController, DialogService, Managers) { Title = description, AutoCloseOnCompleted = true, DoNotCheckRunStatusOnCompleted = true };
            vm.Start();
            DialogService.DisplayDialogBox(DialogStatus.Normal, description, vm, true, this);
            return vm;
        }

        /// <summary>
        /// Runs the protocol behind a busy dialog and returns true only for a Completed status.
        /// </summary>
        protected bool RunProtocolNoAbort(Protocol protocol, string message, out Result result, string title = null, bool showError = true)
        {
            result = null;
            if (!CreateSessionIfNeeded())
                return false;
            Result localResult = null;
            ProtocolRunStatus localStatus = ProtocolRunStatus.Aborted;
            var runner = Managers.CreateProtocolRunner(protocol);
            runner.RunEnded += (s, e) =>
            {
                Managers.SetInstrumentBusy(false);
                DialogService.CloseBusyIndicator();
                localStatus = e.RunInfo.Status;
                if (localStatus == ProtocolRunStatus.Completed)
                    localResult = e.Result;
                else if (showError)
                    ShowError(e.RunInfo.AbortReason, title: title);
            };
            Managers.SetInstrumentBusy(true);
            runner.RunAsync();
            DialogService.DisplayDialogBox(DialogStatus.Busy, "", message, true, this);
            result = localResult;
            return localStatus == ProtocolRunStatus.Completed;
        }

        protected bool ExecuteProtocol(string protocolName, string message, out Result result, params IParameter[] parameters)
        {
            result = null;
            Protocol protocol;
            if (!TryRetrieveProtocol(protocolName, out protocol))
                return false;
            foreach (var parameter in parameters)
                protocol.MetaData.Execution.RequiredParameters[parameter.Name].Value = parameter.Value;
            return RunProtocolNoAbort(protocol, message, out result);
        }

        protected void ShowRunError(ProtocolRunInfo runInfo)
        {
            ShowError(string.Format(Resources.RunAbortedStatusMessage, runInfo.HasAbortReason ? runInfo.AbortReason : string.Empty));
        }

        /// <summary>Reports a run that ended with an error or an abort.</summary>
        protected void ProcessProtocolError(RunEndedEventArgs e)
        {
            if (e.RunInfo.Status != ProtocolRunStatus.Completed)
                ShowRunError(e.RunInfo);
        }

        /// <summary>Asks for the run-time parameters; false when the user cancels.</summary>
        protected bool PromptForInput(IEnumerable<IParameter> parameters)
        {
            var vm = new InputViewModel(NavigationController, DialogService, Managers, parameters) { Title = Resources.OptionsTitle };
            return DialogService.DisplayDialogBox(DialogStatus.Normal, Resources.OptionsTitle, vm, false, this);
        }

        #endregion

        #region Instrument actions (system protocols of the product, see AresCSC48.Installables AresProtocols)

        /// <summary>Sets the indicator LED (IndicatorLEDControl) and remembers the mode.</summary>
        public void TurnLedIndicator(IndicatorLightMode mode, bool silent = true, bool resetFinishDurations = true)
        {
            Managers.SetIndicatorLightMode(mode);
            try
            {
                Protocol protocol;
                if (Managers.SessionID == Guid.Empty || !TryRetrieveProtocol("IndicatorLEDControl", out protocol))
                    return;
                protocol.MetaData.Execution.RequiredParameters["IndicatorLEDNumber"].Value = (int)mode;
                var runner = Managers.CreateProtocolRunner(protocol);
                runner.RunAsync();
            }
            catch (Exception ex)
            {
                Logger.Error("Indicator LED", ex);
                ShowError(ex.Message, ex, silent: silent);
            }
        }

        /// <summary>Runs IsDoorOpen; false when the query failed.</summary>
        protected bool TryQueryIsDoorOpen(out bool isOpen)
        {
            isOpen = false;
            Result result;
            if (!ExecuteProtocol("IsDoorOpen", Resources.LoadingMessage, out result))
                return false;
            IParameter value;
            if (result != null && result.DataParameters != null && result.DataParameters.TryGetValue("IsDoorOpen", out value))
                isOpen = value.AsBoolean;
            return true;
        }

        protected bool OpenDoor(bool wait)
        {
            Result result;
            return ExecuteProtocol("OpenDoor", Resources.OpenDoor, out result);
        }

        public bool RunSelfTest(bool withScreening = true)
        {
            Result result;
            bool passed = ExecuteProtocol("SelfTest", Resources.LoadingMessage, out result);
            Managers.HasSelfTestPassed = passed;
            if (!passed && withScreening)
                ShowError(Resources.SelfTestHasNotPassed);
            return passed;
        }

        public bool RunCleanUp(bool prompt, bool doOpenDoor = true)
        {
            if (prompt && !DialogService.ShowYesNoMessageBox(Resources.CleanupDeckTray, Resources.Warning, MessageBoxImage.Question, Resources.OkButtonText, Resources.CancelButtonText, this))
                return false;
            Result result;
            bool done = ExecuteProtocol("CleanUp", Resources.CleanupDeckTray, out result);
            if (done && doOpenDoor)
                OpenDoor(true);
            return done;
        }

        /// <summary>Starts Sanitization for the given minutes without waiting for it.</summary>
        public void RunSanitizationAsync(int minutes)
        {
            Protocol protocol;
            if (!CreateSessionIfNeeded() || !TryRetrieveProtocol("Sanitization", out protocol))
                return;
            protocol.MetaData.Execution.RequiredParameters["durationInMinutesVar"].Value = minutes;
            var runner = Managers.CreateProtocolRunner(protocol);
            Managers.SanitizationRunStatus = RunStatus.Running;
            Managers.SetInstrumentBusy(true, "InstrumentBusySanitization");
            runner.RunEnded += (s, e) =>
            {
                Managers.SetInstrumentBusy(false);
                Managers.SanitizationRunStatus = e.RunInfo.Status == ProtocolRunStatus.Completed ? RunStatus.Complete : RunStatus.Aborted;
            };
            runner.RunAsync();
        }

        /// <summary>A kit may be used up to the end of its expiry month; expired kits ask first unless allowed.</summary>
        protected bool CheckExpirationDate(DateTime expirationDate)
        {
            if (expirationDate >= DateTime.Now)
                return true;
            if (Managers.SettingsHelper.SetupSettings.AllowExpiredKits)
                return true;
            ShowError(string.Format(Resources.ExpirationDateMessage, expirationDate.ToString("yyyy-MM")), Resources.Warning);
            return false;
        }

        /// <summary>
        /// Reads a kit barcode (scanning it when none is given and showDialog is set) and returns
        /// the IDs of the methods of the stored kits with that catalog number.
        /// </summary>
        protected List<Guid> ScanProtocolID(out KitBox kitBox, string barcode, string catalogNumber = null, string lotNumber = null, bool showDialog = true)
        {
            kitBox = null;
            if (string.IsNullOrEmpty(barcode) && showDialog)
            {
                var scan = new ScanBarCodeViewModel(NavigationController, DialogService, Managers);
                if (!DialogService.DisplayDialogBox(DialogStatus.Normal, Resources.ScanBarcodeDialogTitle, scan, false, this))
                    return new List<Guid>();
                barcode = scan.BarCodeText;
            }
            if (!KitBox.TryParseBarcode(barcode, out kitBox))
            {
                if (showDialog)
                    ShowError(string.Format(Resources.IncorrectBarcodeErrorMessage, barcode, catalogNumber, lotNumber), Resources.InvalidCatalogNumberTitle);
                return new List<Guid>();
            }
            string catalog = kitBox.CatalogNumber;
            if (!string.IsNullOrEmpty(catalogNumber) && catalog != catalogNumber)
            {
                ShowError(Resources.KitTypeMismatchErrorText, Resources.InvalidCatalogNumberTitle);
                return new List<Guid>();
            }
            return Storage.RetrieveObjects<AresKit>(Managers.InstallID)
                .Where(k => k.CatalogNumber == catalog)
                .SelectMany(k => k.ProtocolIDList ?? new List<Guid>())
                .Where(id => id != Guid.Empty)
                .Distinct()
                .ToList();
        }

        #endregion
    }
}
