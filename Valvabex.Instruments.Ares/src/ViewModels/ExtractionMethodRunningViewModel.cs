/*
 * Turns a finished extraction run into a stored report, then walks the operator through the end of
 * the run. When the run ends, OnExtractionRunEnded builds an ExtractionRunReport from the run
 * info, sample positions and checklist. It signals the outcome by LED, sound and email, stores and
 * optionally exports the report, and runs the post-processing protocol. FinishExtraction then
 * shows the open-door dialog, cleans up engaged plungers, starts sanitization if configured, and
 * navigates to the report page or closes the view. If the view is not active when the run ends,
 * finishing is deferred until OnActivated, and _isFinalized keeps it from running twice.
 */
namespace Valvabex.Instruments.Ares.ViewModels
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using System.Media;
    using System.Resources;
    using System.Runtime.CompilerServices;
    using System.Text;
    using System.Threading;
    using System.Windows;
    using System.Windows.Input;
    using Valvabex.ClientCore;
    using Valvabex.Generics;
    using Valvabex.Generics.Business;
    using Valvabex.Generics.Exports;
    using Valvabex.Instruments.Ares;
    using Valvabex.Instruments.Ares.Properties;
    using Valvabex.Instruments.Ares.Services;
    using Valvabex.Protocols;
    using Valvabex.Results;
    using Valvabex.StorageManager.Contracts;
    using Valvabex.UI.ViewModels;
    using Valvabex.UI.ViewModels.Dialogs;

    using Valvabex.Metadata;
    using Protocol = Valvabex.Protocols.Protocol;
    using Result = Valvabex.Results.Result;

    public class ExtractionMethodRunningViewModel : MethodRunningViewModel
    {
        /// <summary>
        /// Set once FinishExtraction has been called, either directly after the run or from
        /// OnActivated, so the finishing dialogs and navigation happen only once.
        /// </summary>
        private bool _isFinalized;
        /// <summary>
        /// Folder of the TSV file from the last auto export. It stays empty if the export failed
        /// before that file was written. FinishExtraction compares it with the configured
        /// auto-export path.
        /// </summary>
        private string exportFolder = string.Empty;
        /// <summary>
        /// Set when any auto-export step throws. FinishExtraction then shows the export error
        /// instead of the folder-mismatch message.
        /// </summary>
        private bool _autoExportFailed = false;
        /// <summary>
        /// Created in the constructor and used in FinishExtraction to check for engaged plungers
        /// and to decide whether the door is opened and cleanup is run.
        /// </summary>
        private AresVisionSystemViewModel _visionSystem;
        /// <summary>
        /// True when the TSV export folder differs from the configured AutoExportPath. This
        /// includes the case where the export failed and the folder stayed empty.
        /// </summary>
        private bool _exportFolderChanged = false;
        private bool _isDialogMode = false;

        protected Guid TypeID { get; set; }

        public string Catalog { get; set; }

        public string FrontTrayBarcode { get; set; }

        public string BackTrayBarcode { get; set; }

        public Guid ID { get; protected set; }

        public AresCheckListViewModelBase CheckListViewModel { get; set; }

        public ExtractionPosition[] ExtractionPositions { get; set; }

        public bool IsFrontDeckPresent { get; set; }

        public bool IsBackDeckPresent { get; set; }

        /// <summary>
        /// Null until OnExtractionRunEnded assigns ResultReport, or if ResultReport holds another
        /// report type.
        /// </summary>
        public ExtractionRunReport ExtractionRunReport => this.ResultReport as ExtractionRunReport;

        /// <summary>
        /// Status of the stored report, or null while no extraction report exists. InvalidateStatus
        /// raises change notification for it.
        /// </summary>
        public ProtocolRunStatus? ReportStatus
        {
            get
            {
                ExtractionRunReport extractionRunReport = this.ExtractionRunReport;
                if (extractionRunReport == null)
                {
                    return null;
                }
                return (ProtocolRunStatus?)extractionRunReport.RunInfo.Status;
            }
        }

        /// <summary>
        /// Portal sample records keyed by position number. IsAddedFromPortal reads this to mark
        /// report positions as tracked.
        /// </summary>
        public Dictionary<int, Portal.Model.SampleRecord> PortalData { get; set; }

        public bool IsPostProcessingCompleted { get; set; }

        /// <summary>
        /// Raises property change only when the value actually changes. FinishExtraction sets it
        /// around the open-door dialog.
        /// </summary>
        public bool IsDialogMode
        {
            get => this._isDialogMode;
            set
            {
                if (this._isDialogMode != value)
                {
                    this._isDialogMode = value;
                    this.OnPropertyChanged("IsDialogMode");
                }
            }
        }

        public string UserNotes { get; set; }

        /// <summary>
        /// When set and the portal is enabled, an aborted run that is not saved locally is still
        /// sent to the portal through the two-argument ExportToPortal overload.
        /// </summary>
        internal bool PortalTest { get; set; }
        public ExtractionMethodRunningViewModel(Protocol protocol, IViewModelsNavigation navigationController, IDialogService dialogService, Ares.Services.ManagersHelper managers)
            : base(protocol, navigationController, dialogService, managers)
        {
            this._visionSystem = new AresVisionSystemViewModel(navigationController, dialogService, managers);
        }

        /// <summary>
        /// Finishes a run that ended while this view was inactive. OnExtractionRunEnded only calls
        /// FinishExtraction when IsActive is true; otherwise it marks the instrument busy and
        /// leaves finishing to this method.
        /// </summary>
        protected override void OnActivated()
        {
            base.OnActivated();

            if (this.ExtractionRunStatus == RunStatus.Aborted || this.ExtractionRunStatus == RunStatus.Complete)
            {
                if (!this._isFinalized)
                {
                    this.FinishExtraction();
                    this._isFinalized = true;
                }
            }
        }

        /// <summary>
        /// Registers this view model on the shared managers while the run is in progress.
        /// FinishExtraction clears the registration.
        /// </summary>
        protected override void OnRunStarted(EventArgs args)
        {
            base.OnRunStarted(args);
            this.Managers.ExtractionMethodRunningViewModel = this;
            this.InvalidateStatus();
        }

        /// <summary>
        /// Decides whether a position's sample came from the portal. It matches either the same
        /// sample ID at the same position number, or the same count of entries with that sample ID
        /// on both sides. For example, a sample at portal position 3 and at run position 5, once
        /// each, counts as tracked through the count rule.
        /// </summary>
        private bool IsAddedFromPortal(ExtractionPosition pos)
        {
            if (this.PortalData == null)
            {
                return false;
            }

            if (this.PortalData.ContainsKey(pos.PositionNumber) && this.PortalData[pos.PositionNumber].SampleID == pos.SampleID)
            {
                return true;
            }

            if (this.PortalData.Where(p => p.Value.SampleID == pos.SampleID).Count() == this.ExtractionPositions.Where(p => p.SampleID == pos.SampleID).Count())
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Builds the report and runs the end-of-run work before the base handler processes the end
        /// of the run.
        /// </summary>
        protected override void OnRunEnded(EventArgs args)
        {
            this.OnExtractionRunEnded();
            base.OnRunEnded(args);
        }

        /// <summary>
        /// Picks the coarsest unit that exceeds one and rounds to an integer. For example, 90
        /// minutes is 1.5 hours, which shows as 2 hours. Exactly 60 minutes is not over one hour,
        /// so it shows as 60 minutes. 59.6 seconds is under one minute, so it shows as 60 seconds.
        /// </summary>
        protected override void OnRunProgressChanged(RunProgressEventArgs args)
        {
            base.OnRunProgressChanged(args);
            if (args.TimeRemaining.TotalHours > 1)
            { this.Managers.StatusMessage = string.Format(Resources.ExtractionStatusHoursText, (int)Math.Round(args.TimeRemaining.TotalHours)); }
            else if (args.TimeRemaining.TotalMinutes > 1)
            { this.Managers.StatusMessage = string.Format(Resources.ExtractionStatusMinutesText, (int)Math.Round(args.TimeRemaining.TotalMinutes)); }
            else
            { this.Managers.StatusMessage = string.Format(Resources.ExtractionStatusSecondsText, (int)Math.Round(args.TimeRemaining.TotalSeconds)); }
        }

        public override void ExecuteNavigation(NavigationCommandParameter parameter)
        {
            if (parameter != null)
            {
                this.NavigationController.NavigateTo(parameter);
            }
        }

        /// <summary>
        /// Runs once when the protocol run ends. Interaction stays disabled until the finally
        /// block. Any exception is reported through ShowError rather than rethrown.
        /// </summary>
        public void OnExtractionRunEnded()
        {
            try
            {
                this.IsInteractionDisabled = true;
                this.Managers.StatusMessage = string.Empty;
                ProtocolRunInfo runInfo = this.RunInfo;
                Result runResult = this.RunResult;
                SystemInfo systemInfo = this.SystemInfo;
                // The checklist view model must be set before the run ends, because it is
                // dereferenced here without a null check.
                ChecklistItem[] items = this.CheckListViewModel.ToChecklistItems;
                var report = new ExtractionRunReport(runInfo, this.ExtractionPositions, systemInfo, items);

                // A user abort is recognised only by the abort reason text "aborted by user",
                // compared case-insensitively.
                var isUserCanceledRun = runInfo.HasAbortReason && runInfo.HasAbortReason && runInfo.AbortReason.ToLower() == "aborted by user";

                report.UserNotes = this.UserNotes;
                report.IsIVD = !this.IsResearchModeEnabled;
                this.DialogService.CloseBusyIndicator();
                // Aborts not caused by the user flash the LED red and, if sound notification is
                // allowed, sound the alarm until the message box is dismissed. User aborts just
                // switch the LED off. Email goes out for any abort when enabled.
                if (runInfo.Status == ProtocolRunStatus.Aborted)
                {
                    if (!isUserCanceledRun)
                    {
                        this.TurnLedIndicator(IndicatorLightMode.FlashRed, true, true);
                        if (Managers.SettingsHelper.NotificationSettings.AllowAbortedExtractionSoundNotification)
                        {
                            this.StartAlarm();
                            string message = string.Format(Resources.ExtractionProtocolAbortedMessage, this.ProtocolName, runInfo.HasAbortReason ? runInfo.AbortReason : string.Empty);
                            string title = Resources.ExtractionTitleText;
                            Tools.ShowMessage(this.DialogService, message, title, MessageBoxImage.Hand);
                            this.StopAlarm();
                            this.TurnLedIndicator(IndicatorLightMode.Off, true, true);
                        }
                    }
                    else
                    {
                        TurnLedIndicator(IndicatorLightMode.Off, true, true);
                    }

                    if (Managers.SettingsHelper.NotificationSettings.AllowAbortedExtractionEmailNotification)
                    {
                        string[] adresses = EmailNotification.GetEmailsFromText(Managers.SettingsHelper.NotificationSettings.UserEmail);
                        // Email is sent only when the configured email settings and the parsed
                        // recipient list pass validation. Otherwise nothing is sent and no error
                        // is shown.
                        if (EmailNotification.AreEmailSettingsValid(Managers.SettingsHelper.EmailSettings, adresses))
                        {
                            EmailNotification emailNotification = new EmailNotification(Managers.SettingsHelper.EmailSettings);
                            string subject = string.Format(
                                Resources.EmailNotificationExtractionSubjectAborted,
                                AresMainViewModel.ApplicationName,
                                runInfo.ProtocolDisplayName);
                            string body = this.GetEmailNotificationBody(Resources.EmailNotificationExtractionBodyAborted);
                            emailNotification.SendSilentlyAsync(adresses, subject, body);
                        }
                    }
                }
                else if (runInfo.Status == ProtocolRunStatus.Completed)
                {
                    this.TurnLedIndicator(IndicatorLightMode.FlashGreen, true, true);
                    if (Managers.SettingsHelper.NotificationSettings.AllowCompleteExtractionSoundNotification)
                    {
                        // Plays the exclamation sound three times, one second apart, so this step
                        // blocks for about three seconds.
                        for (int i = 0; i < 3; i++)
                        {
                            SystemSounds.Exclamation.Play();
                            System.Threading.Thread.Sleep(1000);
                        }
                    }

                    if (Managers.SettingsHelper.NotificationSettings.AllowCompleteExtractionEmailNotification)
                    {
                        string[] adresses = EmailNotification.GetEmailsFromText(Managers.SettingsHelper.NotificationSettings.UserEmail);
                        if (EmailNotification.AreEmailSettingsValid(Managers.SettingsHelper.EmailSettings, adresses))
                        {
                            EmailNotification emailNotification = new EmailNotification(Managers.SettingsHelper.EmailSettings);
                            string subject = string.Format(
                                Resources.EmailNotificationExtractionSubjectCompleted,
                                AresMainViewModel.ApplicationName,
                                runInfo.ProtocolDisplayName);
                            string body = this.GetEmailNotificationBody(Resources.EmailNotificationExtractionBodyCompleted);
                            emailNotification.SendSilentlyAsync(adresses, subject, body);
                        }
                    }
                }

                // Copies the sample-entry column settings onto the report so it knows which
                // optional fields to show. Concentration is always marked as used.
                var entrySettings = Managers.SettingsHelper.SampleEntrySettings;
                report.IsElutionTubeIDUsed = entrySettings.ElutionTubeID;
                report.IsConcentrationUsed = true;
                report.IsCartridgeIDUsed = entrySettings.CartridgeID;
                report.IsCustom1Used = entrySettings.FirstCustomScannedField;
                report.IsCustom2Used = entrySettings.SecondCustomScannedField;
                report.Custom1Label = entrySettings.FirstCustomScannedFieldName;
                report.Custom2Label = entrySettings.SecondCustomScannedFieldName;
                report.FrontTrayBarcode = this.FrontTrayBarcode;
                report.BackTrayBarcode = this.BackTrayBarcode;
                report.IsPortalEnabled = this.IsPortalEnabled;
                report.IsStoredToPortal = false;

                // Only positions in use get a tracked flag. Unused positions keep whatever
                // IsTracked value the report gave them.
                foreach (var pos in report.ExtractionPositions)
                {
                    if (pos.IsInUse)
                    {
                        pos.IsTracked = IsAddedFromPortal(pos);
                    }
                }

                this.ResultReport = report;
                // The report is stored and auto-exported unless the run was aborted and aborted
                // runs are not saved. The portal export happens before local storage.
                if (report.RunInfo.Status != ProtocolRunStatus.Aborted || Managers.SettingsHelper.SetupSettings.SaveAbortedRuns)
                {
                    if (this.IsPortalEnabled)
                    {
                        this.ExportToPortal(report);
                    }
                    else
                    {
                        Logger.Info("Portal disabled, skipping export");
                    }
                    this.StoreReport(report, runResult);
                    if (Managers.SettingsHelper.ExportSettings.AllowAutoExport)
                    {
                        try
                        {
                            string fileName;
                            Guid reportID = StoredItem.GetTypeID(typeof(ExtractionRunReport));
                            // PDF and Excel exports are optional, but TSV is always exported when
                            // auto export is on. The TSV file path alone sets exportFolder. Only
                            // the Excel export raises the auto-exported domain event.
                            if (Managers.SettingsHelper.ExportSettings.ExportToPDFFile)
                            {
                                fileName = this.ExportToFile("Pdf", reportID, this.ResultReport.ID);
                            }

                            if (Managers.SettingsHelper.ExportSettings.ExportToExcelFile)
                            {
                                fileName = this.ExportToFile("Excel", reportID, this.ResultReport.ID);

                                DomainEvents.Raise(new ResultAutoExportedDomainEvent() { FileName = fileName, ResultName = this.ResultReport.Name });
                            }

                            fileName = this.ExportToFile("Tsv", reportID, this.ResultReport.ID);
                            exportFolder = Path.GetDirectoryName(fileName);
                        }
                        catch (Exception exc)
                        {
                            this.Logger.Error("Auto Export failure.", exc);
                            this._autoExportFailed = true;
                        }
                        finally
                        {
                            // Runs even after an export failure. In that case exportFolder keeps
                            // its earlier value, usually empty, so the mismatch flag is also set.
                            // FinishExtraction shows the failure message first.
                            if (exportFolder != Managers.SettingsHelper.ExportSettings.AutoExportPath)
                            {
                                this._exportFolderChanged = true;
                            }
                        }
                    }
                }
                else if (IsPortalEnabled && PortalTest && report.RunInfo.Status == ProtocolRunStatus.Aborted)
                {
                    this.ExportToPortal(report, true);
                }
                // The post-processing protocol is asked to eject only after a completed run. Its
                // result later decides whether FinishExtraction forces the door open and cleanup.
                bool doEject = this.ExtractionRunReport.RunInfo.Status == ProtocolRunStatus.Completed;
                this.IsPostProcessingCompleted = this.RunExtractionPostProcessing(doEject);

                this.Managers.StatusMessage = string.Empty;

                this.InvalidateStatus();

                // Finishing needs the view to be active because it shows dialogs and navigates.
                // Otherwise the instrument is marked busy and OnActivated finishes later.
                if (this.IsActive)
                {
                    this.FinishExtraction();
                    this._isFinalized = true;
                }
                else
                {
                    this.Managers.SetInstrumentBusy(true);
                }
            }
            catch (Exception exc)
            {
                this.ShowError(Resources.ExtractionFailedMessage, exc);
            }
            finally
            {
                this.IsInteractionDisabled = false;
            }
        }

        /// <summary>
        /// Ends the run from the operator's side and always leaves the view. It either navigates to
        /// the report page, or in the finally block closes the view, including when an exception
        /// occurs before exitToSummary is set.
        /// </summary>
        public void FinishExtraction()
        {
            var exitToSummary = false;
            try
            {
                // True for any aborted status, not only for user aborts. The user-abort text check
                // is done separately further down.
                bool isAbortedByUser = this.ExtractionRunReport.RunInfo.Status == ProtocolRunStatus.Aborted ? true : false;
                this.Managers.ExtractionMethodRunningViewModel = null;
                // The summary page opens for completed runs, and for aborted runs only when
                // aborted runs are saved, matching whether OnExtractionRunEnded stored the report.
                exitToSummary = !isAbortedByUser || Managers.SettingsHelper.SetupSettings.SaveAbortedRuns;
                this.Managers.StatusMessage = string.Empty;
                this.InvalidateStatus();
                string title = string.Format(Resources.ProtocolRunningTitle, this.ProtocolName);
                this.HelpParameter = "ExtractionProtocolRunningOpenDoor";

                IsDialogMode = true;

                // Appends the portal export result to the step text shown in the dialog, but only
                // for runs that were not aborted.
                if (ExtractionRunReport.IsPortalEnabled && !isAbortedByUser)
                {
                    if (ExtractionRunReport.IsStoredToPortal)
                    {
                        CurrentStep = CurrentStep + "\n" + Resources.ReportExportedToPortalMessage;
                    }
                    else
                    {
                        CurrentStep = CurrentStep + "\n" + Resources.ReportFailedToPortalMessage;
                    }
                }

                // Shows the open-door dialog with this view model as its content, with
                // IsDialogMode true while it is up.
                this.DialogService.DisplayDialogBox(DialogStatus.OpenDoor, title, this, true, this);
                this.TurnLedIndicator(IndicatorLightMode.Off, true, true);

                IsDialogMode = false;

                // Without the vision system, the door is opened here without further checks.
                if (!this._visionSystem.IsEnabled)
                {
                    this.OpenDoor(false);
                }

                IsDialogMode = false;

                this.HelpParameter = null;

                this._visionSystem.IsFrontDeckPresent = this.IsFrontDeckPresent;
                this._visionSystem.IsBackDeckPresent = this.IsBackDeckPresent;

                // Cleanup is needed when the door must be forced open without a vision system, or
                // when any plunger is still engaged. The first cleanup opens the door only if all
                // plungers are engaged. Each successful cleanup re-checks the plungers, and a
                // failed cleanup ends the loop.
                EngagedPlungers plungers = this._visionSystem.CheckForEngagedPlungers();
                bool openDoor = isAbortedByUser || !this.IsPostProcessingCompleted;
                if ((!this._visionSystem.IsEnabled && openDoor) || plungers != EngagedPlungers.None)
                {
                    bool doOpenDoor = plungers == EngagedPlungers.All;
                    do
                    {
                        if (this.RunCleanUp(!this._visionSystem.IsEnabled, doOpenDoor))
                        {
                            plungers = this._visionSystem.CheckForEngagedPlungers();
                            doOpenDoor = false;
                        }
                        else
                        {
                            plungers = EngagedPlungers.None;
                        }
                    }
                    while (plungers != EngagedPlungers.None);
                }

                this.TurnLedIndicator(IndicatorLightMode.Off, true, true);

                // Sanitization is flagged as pending on the managers, then started asynchronously
                // with the configured duration while the LED flashes green.
                var s = this.Managers.SettingsHelper.SanitizeSettings;
                bool sanitize = s.SanitizeAfterExtraction;
                if (sanitize)
                {
                    this.Managers.IsSanitizationAfterExtractionPending = true;
                }

                if (sanitize)
                {
                    this.TurnLedIndicator(IndicatorLightMode.FlashGreen, true, true);
                    RunSanitizationAsync(s.SanitizationTimeInMinutes);
                }

                if (exitToSummary)
                {
                    var param = new AresNavigationParameter(AresView.ExtractionReportPage, NavigationType.Open);
                    param.ExtractionRunReport = this.ExtractionRunReport;
                    this.NavigationController.NavigateTo(param);

                    // Only one export problem is reported. An export failure takes precedence over
                    // a changed export folder.
                    if (this._autoExportFailed)
                    {
                        Tools.ShowMessage(this.DialogService, Resources.AutoExportFailureErrorMessage, Resources.ErrorTitle, MessageBoxImage.Error);
                    }
                    else if (this._exportFolderChanged)
                    {
                        this.DialogService.ShowMessageBox(string.Format(Resources.ExportFolderNotFound, Managers.SettingsHelper.ExportSettings.AutoExportPath, this.exportFolder), Resources.ErrorTitle, MessageBoxButton.OK, MessageBoxImage.Error, this);
                    }
                }
                else if (isAbortedByUser && this.ExtractionRunReport.RunInfo.HasAbortReason && this.ExtractionRunReport.RunInfo.AbortReason.ToLower() == "aborted by user")
                {
                    string message = string.Format(Resources.ExtractionProtocolAbortedMessage, this.ProtocolName, this.ExtractionRunReport.RunInfo.HasAbortReason ? this.ExtractionRunReport.RunInfo.AbortReason : string.Empty);
                    Tools.ShowMessage(this.DialogService, message, Resources.ExtractionTitleText, MessageBoxImage.Hand);
                }
            }
            catch (Exception exc)
            {
                this.ShowError(Resources.ExtractionFinalizingFailedMessage, exc);
            }
            finally
            {
                if (!exitToSummary)
                {
                    this.NavigationController.NavigateTo(new NavigationCommandParameter(NavigationType.Close));
                }
            }
        }

        /// <summary>
        /// Runs the stored "ExtractionPostProcessing" protocol with its doEjectVar parameter set
        /// from doEject. Returns false when that protocol cannot be retrieved; otherwise returns
        /// the result of RunProtocolNoAbort.
        /// </summary>
        protected bool RunExtractionPostProcessing(bool doEject)
        {
            Protocol protocol;
            if (!this.TryRetrieveProtocol("ExtractionPostProcessing", out protocol))
            {
                return false;
            }

            protocol.MetaData.Execution.RequiredParameters.Modify("doEjectVar", doEject);
            Result result;
            return this.RunProtocolNoAbort(protocol, Resources.FinalizingExtractionMessage, out result);
        }

        /// <summary>
        /// Builds a plain-text email body of label/value lines under the given heading. The end
        /// time is the start plus the duration. The duration uses the hh:mm:ss format, so 1 h 25
        /// min 7 s appears as 01:25:07, and whole days are not shown.
        /// </summary>
        private string GetEmailNotificationBody(string heading)
        {
            StringBuilder message = new StringBuilder();

            message.AppendLine(heading).AppendLine();
            message.Append(ResourcesAresCommon.InstrumentNameLabeltext).Append(": ").AppendLine(Managers.SystemInfo.InstrumentName);
            message.Append(ResourcesAresCommon.InstrumentSerialNoLabelText).Append(": ").AppendLine(Managers.SystemInfo.InstrumentSerialNo);
            message.Append(ResourcesAresCommon.OperatorLabelText).Append(": ").AppendLine(this.RunInfo.UserID);
            message.Append(ResourcesAresCommon.RunDateLabelText).Append(": ").AppendLine(this.RunInfo.RunDateTimeUnspecified.ToShortDateString());
            message.Append(ResourcesAresCommon.StartTimeLabelText).Append(": ").AppendLine(this.RunInfo.RunDateTimeUnspecified.ToLongTimeString());
            message.Append(ResourcesAresCommon.EndTimeLabelText).Append(": ").AppendLine(this.RunInfo.RunDateTimeUnspecified.Add(this.RunInfo.Duration).ToLongTimeString());
            message.Append(ResourcesAresCommon.DurationLabelText).Append(": ").AppendLine(this.RunInfo.Duration.ToString(@"hh\:mm\:ss"));
            // The status line appends " - " and the abort reason when there is one.
            message.Append(ResourcesAresCommon.RunStatusLabelText).Append(": ").AppendLine(this.RunInfo.Status + (this.RunInfo.HasAbortReason ? " - " + this.RunInfo.AbortReason : string.Empty));

            return message.ToString();
        }

        /// <summary>
        /// Notifies bindings of both status properties. InvalidateRequerySuggested makes WPF
        /// re-check command CanExecute states, so buttons reflect the new run state.
        /// </summary>
        private void InvalidateStatus()
        {
            this.OnPropertyChanged("ExtractionRunStatus");
            this.OnPropertyChanged("ReportStatus");
            CommandManager.InvalidateRequerySuggested();
        }
    }
}
