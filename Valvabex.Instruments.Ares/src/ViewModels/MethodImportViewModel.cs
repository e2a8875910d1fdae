/*
 * Imports method packages from files into local storage, lists the stored protocols by kit, and
 * deletes them. ExecuteOpenMethodImportDialog lets the user pick several files and passes each to
 * ImportPackage. ImportPackage opens the file with each supported passphrase in turn, then hands
 * every kit and its protocol to ImportMethod, which stores both and writes audit records; system
 * protocols are stored separately. After an import or delete, the Protocols collection is rebuilt
 * from storage by ReadProtocolsFromStorage. ExecuteImportMethods uses PackageKits to find the kit
 * a protocol belongs to.
 */
using Valvabex.Generics;
using Valvabex.Generics.Business;
using Valvabex.Instruments.Ares.Properties;
using Valvabex.Instruments.Ares.Services;
using Valvabex.Products;
using Valvabex.Protocols;
using Valvabex.StorageManager.Contracts;
using Valvabex.UI.ViewModels;
using Valvabex.UI.ViewModels.Dialogs;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.IO;
using System.Windows;
using System.Windows.Input;

namespace Valvabex.Instruments.Ares.ViewModels
{
    public class MethodImportViewModel : PackageImportBase
    {
        /// <summary>
        /// Created on the first read of DeleteProtocolCommand and reused after that.
        /// </summary>
        private RelayCommand _deleteProtocolCommand;

        /// <summary>
        /// Constructor for the MethodImportViewModel sets the title and creates the package collections.
        /// </summary>
        public MethodImportViewModel(IViewModelsNavigation navigationController, IDialogService dialogService, ManagersHelper managers) : 
            base(navigationController, dialogService, managers)
        {
            Title = Resources.SettingsMethodsTitle;
            PackageProtocols = new ObservableCollection<ProtocolViewModel>();
            PackageKits = new ObservableCollection<AresKit>();
        }

        /// <summary>
        /// A collection of AresKit objects that represent the kits that are included in loaded Packages.
        /// This is a property to facilitate matching each Protocol with the Kit it belongs to in the associated Method Import Dialog
        /// </summary>
        public ObservableCollection<AresKit> PackageKits { get; set; }

        /// <summary>
        /// Builds one ProtocolViewModel per pair of stored kit and protocol ID listed in that kit,
        /// so a protocol shared by two kits appears twice, once per kit. A pair that cannot be
        /// resolved is logged and skipped, and the other pairs are still loaded.
        /// </summary>
        protected override ObservableCollection<ProtocolViewModel> ReadProtocolsFromStorage()
        {
            // Load all Kits and extract Protocols

            ObservableCollection<ProtocolViewModel> protocolsList = new ObservableCollection<ProtocolViewModel>();

            // Protocols are read once, before the loops, and then searched in memory for each kit
            // entry.
            var storedProtocols = Storage.RetrieveObjects<Protocol>(Managers.InstallID);

            var storedKits = Storage.RetrieveObjects<AresKit>(Managers.InstallID);

            foreach (var kit in storedKits)
            {
                foreach (var kitProtocolID in kit.ProtocolIDList)
                {
                    try
                    {
                        // Single needs exactly one stored protocol with this ID whose Attributes
                        // equal None or Customized. A System protocol, a missing ID or a duplicate
                        // ID throws into the catch below.
                        var protocolVM = new ProtocolViewModel(storedProtocols.Single(p => p.ID == kitProtocolID && (p.Attributes == ProtocolAttributes.None || p.Attributes == ProtocolAttributes.Customized)), kit);
                        protocolsList.Add(protocolVM);
                    }
                    catch (Exception ex)
                    {
                        string message = String.Format(Resources.MethodImportErrorMessage, kit.Name, ex.Message);
                        Logger.Error("Errror while loading protocols", ex);
                    }
                }
            }

            return protocolsList;
        }

        /// <summary>
        /// Returns false when CanOverwrite refuses to replace an existing entry, or when a storage
        /// step throws; the error is shown through ShowError. The kit is stored and audited before
        /// StoreProtocol runs, so a failure in StoreProtocol comes after the kit record already
        /// names the new protocol ID.
        /// </summary>
        private bool ImportMethod(Protocol protocol, AresKit kit)
        {
            try
            {
                // Matches on kit ID and protocol name, not protocol ID. A new version of the same
                // method for the same kit therefore replaces the existing entry even though its ID
                // differs.
                ProtocolViewModel pvmToRemove = Protocols.Where(p => p.AresKit.ID == kit.ID && p.Name == protocol.Name).FirstOrDefault();
                if (pvmToRemove != null && !CanOverwrite(pvmToRemove.Protocol, protocol))
                    return false;
                if (pvmToRemove?.Protocol != null)
                {
                    // keep customized flag
                    if (pvmToRemove.Protocol.Attributes == ProtocolAttributes.Customized)
                        protocol.Attributes = ProtocolAttributes.Customized;
                }

                // there is only 1 method for each kit
                kit.ProtocolIDList = new List<Guid>();
                // The list is replaced, not extended, so any other protocol IDs the kit listed are
                // dropped, and ProtocolID and ProtocolIDList hold the same single ID.
                kit.ProtocolIDList.Add(protocol.ID);
                kit.ProtocolID = protocol.ID;

                // Stored under the install ID with the kit name as its name.
                Storage.StoreObject(kit, Managers.InstallID, kit.Name);

                CreateAuditRecord(Resources.ImportedKit, kit.CatalogNumber, AuditItemOperationResult.Success);

                StoreProtocol(protocol);

                // The audit detail is the protocol name and its version joined by one space.
                CreateAuditRecord(Resources.ImportedProtocol, String.Format("{0} {1}", protocol.Name, protocol.MetaData.Versioning), AuditItemOperationResult.Success);

                return true;
            }
            catch (Exception ex)
            {
                ShowError(Resources.FailedToImportMethod, ex, null);
                return false;
            }
        }

        /// <summary>
        /// Returns false for a null argument or when the user cancels the confirmation. If the
        /// selected kit lists more than one protocol, only this ID is removed from it; otherwise
        /// the whole kit is removed. The protocol itself is removed only when exactly one stored
        /// kit referenced it. Example: a protocol listed by kits A and B gives a count of 2, so
        /// deleting it from A leaves the protocol stored for B.
        /// </summary>
        private bool DeleteProtocol(ProtocolViewModel protocolViewModel)
        {
            if (protocolViewModel != null)
            {
                string message = String.Format(Resources.DeleteProtocolMessage, protocolViewModel.Name);
                string caption = Resources.Warning;
                if (!DialogService.ShowYesNoMessageBox(message, caption, MessageBoxImage.Exclamation, Resources.DeleteActionButtonText,Resources.CancelActionButtonText, this))
                    return false;

                // read all AresKit
                var kits = Storage.RetrieveObjects<AresKit>(Managers.InstallID);

                // Existing shared protocols

                int method_kit_count = 0;
                // The count is taken before the kit is changed, so it includes the kit being
                // edited.
                foreach (var kit in kits)
                    foreach (Guid pid in kit.ProtocolIDList)
                        if (pid == protocolViewModel.ID)
                            method_kit_count++;

                // The kit is taken from the freshly read storage list by the view model's kit ID,
                // so the object edited and stored is the current stored copy.
                AresKit aresKit = kits.Where(k => k.ID == protocolViewModel.AresKit.ID).FirstOrDefault();

                if (aresKit.ProtocolIDList.Count > 1)
                {
                    aresKit.ProtocolIDList.Remove(protocolViewModel.ID);

                    Storage.StoreObject(aresKit, Managers.InstallID, aresKit.Name);

                    CreateAuditRecord(Resources.DeletedKitProtocol, protocolViewModel.AresKit.ID.ToString(), AuditItemOperationResult.Success);
                }
                else
                {

                    Storage.RemoveItem(protocolViewModel.AresKit.ID);

                    CreateAuditRecord(Resources.DeletedKit, protocolViewModel.AresKit.ID.ToString(), AuditItemOperationResult.Success);
                }

                // A count of 1 means this kit was the only one referencing the protocol, so the
                // protocol is removed after its kit.
                if (method_kit_count == 1)
                {
                    Storage.RemoveItem(protocolViewModel.ID);

                    CreateAuditRecord(Resources.DeletedProtocol, $"{protocolViewModel.Protocol.Name} {protocolViewModel.Versioning}", AuditItemOperationResult.Success);
                }

                return true;
            }
            return false;
        }


        /// <summary>
        /// If the dialog is cancelled, nothing is imported and Protocols is not reloaded. Otherwise
        /// one summary line per file is built, all lines are shown in a single message, and
        /// Protocols is reloaded from storage.
        /// </summary>
        public override void ExecuteOpenMethodImportDialog(object parameter)
        {
            FileSelectViewModel fileSelectViewModel = CreateSelectFileDialog();
            fileSelectViewModel.IsMultiSelectionEnabled = true;
            fileSelectViewModel.CancelCommandContent = Resources.CancelActionButtonText;
            var message = "";
            if (DialogService.DisplayDialogBox(DialogStatus.OKAndCancel, Resources.ImportMethodFileOpenDialogTitle, fileSelectViewModel, false, this))
            {
                foreach (var viewModel in fileSelectViewModel.SelectedFiles)
                {
                    int importedCount = ImportPackage(viewModel.FileInfo.FullName);
                    // The singular resource is used only for a count of exactly 1, so 0 uses the
                    // plural form. Example: files of 1 and 3 methods give two lines, one singular
                    // and one plural.
                    message += string.Format(importedCount == 1 ? Resources.MethodImportedMessage : Resources.MethodsImportedMessage, importedCount, viewModel.FileInfo.Name);
                    message += "\n";
                }

                Tools.ShowMessage(DialogService, message, Title, MessageBoxImage.Information, null);

                Protocols = ReadProtocolsFromStorage();
            }
        }

        /// <summary>
        /// using <paramref name="packageName"/> to import all method from selected package
        /// </summary>
        /// <returns>number of method imported</returns>
        private int ImportPackage(string packageName)
        {
            // Set before parsing, and reset to an empty string if the package cannot be read.
            SelectedPackageFileName = packageName;

            int numberOfMethodImported = 0;
            try
            {
                Package package = null;
                // Each passphrase is tried in order and the first successful read wins; failures
                // are ignored. If none succeeds, package stays null, and reading its Items throws
                // into the outer catch, which shows the invalid-package message and returns 0.
                var supportedProductTypes = new string[] { AresConstants.MethodPackagePassphrase, AresConstants.AresCSC48MethodPackagePassphrase };
                foreach (var productType in supportedProductTypes)
                {
                    try
                    {
                        package = Serialization.FromFile<Package>(packageName, productType);
                        break;
                    }
                    catch { }
                }

                var items = package.Items.Values;
                IsImportedPackage = false;

                var kitTypeID = StoredItem.GetTypeID(typeof(AresKit));
                // Selects the package items whose type ID is the AresKit type and converts each
                // one to an AresKit. The query runs lazily, when the loop below enumerates it.
                var kits = items.Where(i => i.TypeID == kitTypeID).Select(i => i.As<AresKit>());

                var protocols = GetProtocols(items);

                PackageProtocols.Clear();
                PackageKits.Clear();

                foreach (var kit in kits)
                {
                    try
                    {
                        // A kit without a catalog number is skipped and not counted.
                        if (string.IsNullOrEmpty(kit.CatalogNumber)) continue;

                        // Looks the kit's single ProtocolID up among the package protocols with
                        // attribute None or Customized. No match or several matches throw, the
                        // warning is logged, and only this kit is skipped.
                        var protocol = protocols.Single(p => p.ID == kit.ProtocolID && (p.Attributes == ProtocolAttributes.None || p.Attributes == ProtocolAttributes.Customized));

                        // Counted only when ImportMethod succeeds, so a refused overwrite does not
                        // add to the total.
                        if (ImportMethod(protocol, kit))
                            numberOfMethodImported++;
                    }
                    catch (Exception ex)
                    {
                        Managers.Logger.Warn("Importing " + kit.Name, ex);
                    }
                }

                // store protocols with System attribute
                var systemProtocols = protocols.Where(p => p.Attributes.HasFlag(ProtocolAttributes.System));
                // System protocols are stored without a kit and without the CanOverwrite check.
                // Each one also adds to the returned count. Example: two kits and one system
                // protocol give 3.
                foreach (var protocol in systemProtocols)
                {
                    try
                    {
                        StoreProtocol(protocol);
                        numberOfMethodImported++;
                    }
                    catch (Exception ex)
                    {
                        var message = string.Format("{2} {0}. {1}", protocol.Name, ex.Message, Resources.ImportSystemProtocolError);
                        Managers.Logger.Warn("Importing system" + protocol.Name, ex);
                        // A failure shows a message for this protocol and the loop continues with
                        // the next.
                        Tools.ShowMessage(DialogService, message, Resources.PackageImportTitle, MessageBoxImage.Information, null);
                    }
                }
            }
            catch (Exception ex)
            {
                SelectedPackageFileName = "";
                Managers.Logger.Warn("Importing " + packageName, ex);
                Tools.ShowMessage(DialogService, Resources.ImportInvalidPackageMessage, Resources.PackageImportTitle, MessageBoxImage.Information, null);
            }

            return numberOfMethodImported;
        }

        /// <summary>
        /// method import dialog "Import Method"
        /// </summary>
        /// <param name="parameter"></param>
        public override void ExecuteImportMethods(object parameter)
        {
            // Arguments that are not a ProtocolViewModel are ignored. Single throws unless exactly
            // one PackageKits entry names this protocol, and nothing here catches that exception.
            // The result of ImportMethod is not checked, so Protocols is reloaded whether or not
            // the import succeeded.
            ProtocolViewModel pvm = parameter as ProtocolViewModel;

            if (pvm != null)
            {
                Protocol protocol = pvm.Protocol;

                var catalogKit = PackageKits.Single(pk => pk.ProtocolID == protocol.ID);
                ImportMethod(protocol, catalogKit);

                Protocols = ReadProtocolsFromStorage();
            }
        }

        /// <summary>
        /// method import dialog "Cancel"
        /// </summary>
        public override void ExecuteCancelImportMethods(object parameter)
        {
            // reset 
            IsImportedPackage = false;
            // Only resets the import state; storage is not changed.
            SelectedPackageFileName = "";
        }

        /// <summary>
        /// Created on the first read and reused on later reads.
        /// </summary>
        public ICommand DeleteProtocolCommand
        {
            get
            {
                if (_deleteProtocolCommand == null)
                    _deleteProtocolCommand = new RelayCommand(param => ExecuteDeleteProtocol(param), param => CanExecuteDeleteProtocol(param));

                return _deleteProtocolCommand;
            }
        }

        /// <summary>
        /// Always returns true; it is virtual so a subclass can restrict deletion.
        /// </summary>
        public virtual bool CanExecuteDeleteProtocol(object parameter)
        {
            return true;
        }

        public virtual void ExecuteDeleteProtocol(object parameter)
        {
            // The entry is removed from the in-memory collection only after the storage delete
            // succeeded. Deleting a protocol that is not a ProtocolViewModel changes nothing.
            if(DeleteProtocol(parameter as ProtocolViewModel))
            {
                Protocols.Remove(parameter as ProtocolViewModel);
                OnPropertyChanged("Protocols");
            }
        }
    }
}
