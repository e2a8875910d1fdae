/*
 * Lists service-level protocols from storage, imports more from package files, and runs the
 * selected one. A run dispatches on the protocol's name. The test-code entry opens a script editor
 * dialog, and the self-test runs the base self-test. Any other protocol first prompts for
 * user-input parameters, then runs in an interactive dialog; its outcome is stored as a report
 * before the view navigates to the report page. Import deserializes a package with the base
 * passphrase, passes each service or built-in-for-service protocol through ImportProtocol, reports
 * the counts and rereads the list from storage. Selecting a protocol makes it the only runnable
 * one.
 */
namespace Valvabex.Instruments.Ares.ViewModels
{
    using Valvabex.ClientCore;
    using Valvabex.Generics;
    using Valvabex.Generics.Business;
    using Valvabex.Generics.Exports;
    using Valvabex.Protocols;
    using Valvabex.Results;
    using Valvabex.StorageManager.Contracts;
    using Valvabex.UI.ViewModels;
    using Valvabex.UI.ViewModels.Dialogs;
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.ComponentModel;
    using System.Linq;
    using System.Windows;
    using System.Windows.Input;

    public class ServiceScriptsViewModel : PackageImportBase
    {
        #region fields
        private RelayCommand _runServiceScriptCommand;
        private ObservableCollection<SortDescription> _sortOrder;
        private ProtocolViewModel _selectedProtocol;
        #endregion


        public ServiceScriptsViewModel(IViewModelsNavigation navigationController,
            IDialogService dialogService, Services.ManagersHelper managers)
            : base(navigationController, dialogService, managers)
        {
            Title = Properties.Resources.ServiceScreentTitle;
            PackageProtocols = new ObservableCollection<ProtocolViewModel>();
        }

        #region properties

        /// <summary>
        /// Created on first read with a single ascending sort on Name; later reads return the same
        /// collection, so changes made through it are kept.
        /// </summary>
        public ObservableCollection<SortDescription> SortOrder
        {
            get
            {
                if (_sortOrder == null)
                {
                    _sortOrder = new ObservableCollection<SortDescription>();
                    _sortOrder.Add(new SortDescription("Name", ListSortDirection.Ascending));
                }
                return _sortOrder;
            }
        }

        public ProtocolViewModel SelectedProtocol
        {
            get { return _selectedProtocol; }
            set
            {
                if (_selectedProtocol != value)
                {
                    var oldValue = _selectedProtocol;
                    _selectedProtocol = value;
                    // The old value is passed so OnSelectedProtocolChanged can clear its runnable
                    // flag before the new one is set.
                    OnSelectedProtocolChanged(oldValue);
                    OnPropertyChanged("SelectedProtocol");
                }
            }
        }
        #endregion

        #region methods
        protected override void OnDeactivated()
        {
            base.OnDeactivated();
            // The LED is left alone while the hardware is busy, so an operation still in progress
            // keeps its indicator.
            if (!HardwareIsBusy)
            {
                TurnLedIndicator(IndicatorLightMode.Off, resetFinishDurations: true);
            }
        }

        /// <summary>
        /// Keeps at most one protocol runnable: the protocol losing selection is cleared first,
        /// then the new selection is enabled; a null on either side is skipped.
        /// </summary>
        protected virtual void OnSelectedProtocolChanged(ProtocolViewModel old)
        {
            if (old != null)
            {
                old.IsRunnable = false;
            }

            if ( SelectedProtocol != null )
            {
                SelectedProtocol.IsRunnable = true; 
            }
        }

        /// <summary>
        /// Returns null when no session could be created, so nothing ran; otherwise returns true
        /// only if the run's status is Success, and false for any other status.
        /// </summary>
        private bool? RunProtocolInInteractionMode(Protocol protocol)
        {
            if (!CreateSessionIfNeeded("", false))
            {
                return null;
            }

            // The LED is green while the script dialog is shown and is turned off once
            // DisplayDialogBox returns.
            TurnLedIndicator(IndicatorLightMode.Green,resetFinishDurations : true);
            var vm = new ScriptControlViewModel(protocol, NavigationController, DialogService, Managers) { HelpParameter = "ServiceScript" };
            vm.HelpParameter = this.GetType().Name;
            DialogService.DisplayDialogBox(DialogStatus.NoButton, protocol.DisplayName, vm, true, this);
            TurnLedIndicator(IndicatorLightMode.Off, resetFinishDurations: true);

            // When the dialog produced no result, the parameter list stays empty, and the report
            // is still built, stored and shown.
            ParameterList parameterList = new ParameterList();
            var systemInfo = vm.SystemInfo;
            var runInfo = vm.RunInfo;
            var result = vm.RunResult;
            if ( result != null ) 
            {
                parameterList.Merge(result.GetReturnedParametersAsFlatList(), null, insertBeginning: true);
                parameterList.Merge(result.DataParameters, null, insertBeginning: true);
            }
            var report = new ServiceRunReport(runInfo, systemInfo, null, parameterList);
            StoreReport(report, result);
            ReloadProduct();
            // The new report reaches the report page by riding on the navigation parameter.
            var parameter = new AresNavigationParameter(AresView.ServiceReportPage, NavigationType.ResetNavigation) { ServiceRunReport = report };
            NavigationController.NavigateTo(parameter);
            return runInfo.Status == ProtocolRunStatus.Success;
        }

        protected override ObservableCollection<ProtocolViewModel> ReadProtocolsFromStorage()
        {
            var protocols = new ObservableCollection<ProtocolViewModel>();
            var installProtocols = Storage.RetrieveObjects<Protocol>(Managers.InstallID);
            var userProtocols =
                Storage.RetrieveObjects<Protocol>(StoredItem.GetTypeID(typeof(StoredItem)));
            // Protocols stored under the install ID and under the StoredItem type ID are merged
            // into one list before filtering.
            installProtocols.AddRange(userProtocols);

            // We can only run/import those that are at the Service level,
            //  or are built-in for service.
            foreach (var protocol in installProtocols.FindAll(
                     p => p.Attributes == ProtocolAttributes.Service
                       || p.Attributes == ProtocolAttributes.BuiltInForService))
            {
                // Here Attributes must equal Service or BuiltInForService exactly, whereas import
                // accepts any protocol whose flags include either one.
                var protocolVM = new ProtocolViewModel(protocol);
                protocols.Add(protocolVM);
            }

            // This extra entry exists only in memory and is never stored; its name "TestCode" is
            // what ExecuteRunServiceScript matches to open the script editor instead of running a
            // script.
            if (Properties.Settings.Default.IsTestCodeEnabled)
            {
                var protocolVM = new ProtocolViewModel(new Protocol() 
                {
                    Name = "TestCode",
                    DisplayName = "TestCode",
                    MetaData =
                    {
                        Description ="Service protocol to run test scripts",
                    },
                    Attributes = ProtocolAttributes.TestCode
                });
                protocols.Add(protocolVM);
            }

            return protocols;
        }
        #endregion

        #region methods

        /// <summary>
        /// Returns true when the protocol was stored, and false when the overwrite was refused or
        /// any exception occurred, which is shown to the user first. An existing protocol is
        /// matched on ID or name, and the first match wins.
        /// </summary>
        private bool ImportProtocol(Protocol protocol)
        {
            try
            {
                var existingProtocolVm = Protocols.Where(p => p.ID == protocol.ID || p.Name == protocol.Name).FirstOrDefault();
                if (existingProtocolVm != null)
                {
                    var storedProtocol = existingProtocolVm.Protocol;

                    bool isSameID = storedProtocol.ID == protocol.ID;
                    bool isSameName = storedProtocol.Name == protocol.Name;

                    // Traced cases: stored {ID 5, "A"} against imported {ID 5, "B"} logs a rename
                    // and goes through the overwrite check; {ID 7, "A"} logs a duplicate and is
                    // stored without the check; {ID 5, "A"} only goes through the overwrite check.
                    bool needsConfirmation = isSameID && !isSameName;
                    bool isMissingConfirmation = !isSameID && isSameName;
                    bool isOverwriting = isSameID;

                    if (needsConfirmation)
                    {
                        Managers.Logger.Warn(string.Format(Properties.Resources.ServiceImportRenamesMessage,
                                                           storedProtocol.Name,
                                                           storedProtocol.ID,
                                                           protocol.Name));
                    }

                    if (isMissingConfirmation)
                    {
                        Managers.Logger.Warn(string.Format(Properties.Resources.ServiceImportDuplicatesMessage,
                                                            storedProtocol.Name,
                                                            storedProtocol.ID,
                                                            protocol.Name,
                                                            protocol.ID));
                    }

                    // Only a matching ID asks CanOverwrite; a match on name alone is stored
                    // without asking.
                    if (isOverwriting && !CanOverwrite(storedProtocol, protocol))
                    {
                        return false;
                    }
                }
                StoreProtocol(protocol);
                // The audit record is written only after StoreProtocol returns without throwing.
                CreateAuditRecord(Properties.Resources.ImportedProtocol, $"{protocol.Name} {protocol.MetaData.Versioning}", AuditItemOperationResult.Success);

                return true;
            }
            catch (Exception ex)
            {
                ShowError(Properties.Resources.FailedToImportMethod, ex);
                return false;
            }
        }

        #endregion

        #region methods
        /// <summary>
        /// Opens the script editor dialog for the given protocol and calls ReloadProduct once
        /// DisplayDialogBox returns.
        /// </summary>
        public virtual void ExecuteRunUserScript(Protocol protocol)
        {
            var vm = new ServiceViewModel(NavigationController, DialogService, Managers) { Protocol = protocol };
            DialogService.DisplayDialogBox(DialogStatus.NoButton,Properties.Resources.ServiceRunningTestTitle,
                                           vm, true, this);
            ReloadProduct();
        }
        #endregion

        #region commands
        public ICommand RunServiceScriptCommand
        {
            get
            {
                if (_runServiceScriptCommand == null)
                {
                    _runServiceScriptCommand = new RelayCommand(p => this.ExecuteRunServiceScript(p), p => CanExecuteRunServiceScript(p));
                }
                return _runServiceScriptCommand;
            }
        }

        /// <summary>
        /// Disabled while the instrument is busy; ServiceViewModel sets that flag for the length of
        /// its runs.
        /// </summary>
        public virtual bool CanExecuteRunServiceScript(object parameter)
        {
            return !Managers.IsInstrumentBusy;
        }

        public virtual void ExecuteRunServiceScript(object parameter)
        {
            // A parameter that is not a ProtocolViewModel, including null, does nothing.
            var vm = parameter as ProtocolViewModel;
            if (vm == null)
            {
                return;
            }

            var protocol = vm.Protocol;

            switch (protocol.Name)
            {
                case "TestCode":
                    ExecuteRunUserScript(protocol);
                    break;
                case "SelfTest":
                    RunSelfTest(withScreening: true);
                    break;
                default:

                    // Only parameters flagged RequiresUserInput are prompted for. With none, the
                    // prompt is skipped, and a false return from PromptForInput cancels the run.
                    var requiredParamters = protocol.MetaData.Execution.RequiredParameters.Select(p => p.Value).Where(p => p.Attributes.HasFlag(Generics.ParameterAttributes.RequiresUserInput));
                    if ( requiredParamters.Count() > 0 && !PromptForInput(requiredParamters) ) 
                    {
                        return;
                    }
                
                    // Holds true when the run succeeded, false when it ended with any other
                    // status, and null when no session was created; only false can lead to the
                    // warning below.
                    bool? aborted = RunProtocolInInteractionMode(protocol);
                    if (aborted.HasValue && !aborted.Value)
                    {
                        var showWarningOnabort = false;
                        Generics.IParameter parameter1;
                        // The warning is opt-in per protocol: it shows only when the protocol's
                        // required parameters include ShowWarningOnAbort and that parameter reads
                        // as true.
                        if (protocol.MetaData.Execution.RequiredParameters .TryGetValue("ShowWarningOnAbort", out parameter1))
                        {
                            showWarningOnabort = parameter1.AsBoolean;
                        }

                        if (showWarningOnabort)
                        {
                            DialogService.ShowMessageBox(Properties.Resources.ServiceAbortWarning, Properties.Resources.ServiceProtocolTypeName, MessageBoxButton.OK, MessageBoxImage.Warning, this);
                        }
                    }
                    break;
            }
        }

        #endregion
        #region commands
        public override void ExecuteOpenMethodImportDialog(object parameter)
        {
            var fileSelect = CreateSelectFileDialog(); // upon success selectedFile is not null
            if (DialogService.DisplayDialogBox(DialogStatus.NoButton, Properties.Resources.ImportMethodFileOpenDialogTitle, fileSelect, false, this))
            {
                SelectedPackageFileName = fileSelect.SelectedFile.Name;
                try
                {
                    // Deserialization uses the base class Passphrase; any failure from here
                    // through the list refresh lands in the catch below and shows the
                    // invalid-package message.
                    var package = Serialization.FromFile<Package>(fileSelect.SelectedPath, Passphrase);
                    var items = package.Items.Values;
                    IsImportedPackage = false;

                    var protocols = GetProtocols(items);

                    // clear the list of packages
                    PackageProtocols.Clear();
                    int foundCount = 0;
                    int importedCount = 0;

                    // for service we only import: Service, or Built-in
                    foreach ( var protocol in protocols ) 
                    {
                        if ( protocol.Attributes.HasFlag(ProtocolAttributes.Service) ||
                            protocol.Attributes.HasFlag(ProtocolAttributes.BuiltInForService))
                        {
                            // foundCount counts candidates and importedCount only those
                            // ImportProtocol stored; for example, 3 candidates with one refused
                            // overwrite give 2 of 3.
                            foundCount++;
                            if ( ImportProtocol(protocol))
                            {
                                importedCount++;
                            }
                        }
                    }

                    // Zero candidates give the no-protocols message even when the package holds
                    // protocols of other kinds.
                    if (foundCount == 0)
                    {
                        DialogService.ShowMessageBox(Properties.Resources.NoProtocolsMessage, Title, MessageBoxButton.OK,
                            MessageBoxImage.Information, this);
                    }
                    else
                    {
                        // The singular text is used only when exactly one was imported; for
                        // example, 2 imported of 3 found picks the plural text with arguments 2
                        // and 3.
                        string message = string.Format(importedCount == 1 ? Properties.Resources.ProtocolImportedMessage : Properties.Resources.ProtocolsImportedMessage, importedCount, foundCount);
                        DialogService.ShowMessageBox(message, Title, MessageBoxButton.OK,
                            MessageBoxImage.Information, this);
                    }

                    // refresh the protocol list, one of them may have been renamed
                    Protocols = ReadProtocolsFromStorage();
                }
                catch (Exception e) 
                {
                    // The exception goes to the log, while the user sees only the generic
                    // invalid-package message.
                    Managers.Logger.Warn("Importing " + SelectedPackageFileName, e);
                    DialogService.ShowMessageBox(Properties.Resources.ImportInvalidPackageMessage, Properties.Resources.PackageImportTitle, MessageBoxButton.OK, MessageBoxImage.Information, this);
                }
            }
        }

        /// <summary>
        /// Imports one protocol taken from the command parameter and rereads storage; a parameter
        /// that is not a ProtocolViewModel does nothing, and the import result is not reported
        /// here.
        /// </summary>
        public override void ExecuteImportMethods(object parameter)
        {
            var vm = parameter as ProtocolViewModel;
            if (vm != null)
            {
                var protocol = vm.Protocol;
                ImportProtocol(protocol);

                // refresh the protocol list, one of them may have been renamed
                Protocols = ReadProtocolsFromStorage();
            }
        }        

        /// <summary>
        /// Resets the package state used by the file-dialog import path.
        /// </summary>
        public override void ExecuteCancelImportMethods(object parameter)
        {
            IsImportedPackage = false;
            SelectedPackageFileName = "";
        }

        #endregion
    }
}
