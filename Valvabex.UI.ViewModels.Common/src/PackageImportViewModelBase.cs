    /*
     * Imports protocol packages from a file into instrument storage and keeps a bindable list of
     * the service and maintenance protocols held there. Opening the import dialog reads a Package
     * and copies its flagged protocols into PackageProtocols. Each of those is stored through
     * ImportProtocol with an audit record, and storage is then re-read into Protocols. When
     * nothing was imported and ImportAnyPackageIsEnabled is set, the whole package goes to the
     * storage helper instead. IsImportedPackage is set true at the start of ImportProtocols and
     * reset once the success message has been shown; the import and cancel commands are virtual
     * and do nothing here.
     */
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Linq;
    using System.Windows;
    using System.Windows.Input;
    using Valvabex.ClientCore;
    using Valvabex.Generics;
    using Valvabex.Generics.Business;
    using Valvabex.Protocols;
    using Valvabex.StorageManager;
    using Valvabex.StorageManager.Contracts;
    using Valvabex.UI.ViewModels.Common.Properties;
    using Valvabex.UI.InstrumentViewModel;
    using Valvabex.UI.ViewModels.Dialogs;
using System.IO;
using System.Collections.ObjectModel;

    namespace Valvabex.UI.ViewModels.Common
    {
        public class PackageImportViewModelBase : InstrumentNavigationItemViewModel
        {
            public PackageImportViewModelBase(IViewModelsNavigation navigationController, IDialogService dialogService, InstrumentViewModel.InstrumentViewModel instrument)
                : base(navigationController, dialogService, instrument)
            {
                PackageProtocols = new ObservableCollection<Protocol>();
            }

            private ObservableCollection<Protocol> _protocols;
            /// <summary>
            /// Each read of the getter queries storage again and caches the result in _protocols,
            /// so bindings and ImportProtocol always see current storage but pay for a query every
            /// time.
            /// </summary>
            public ObservableCollection<Protocol> Protocols
            {
                get
                {
                    return _protocols = ReadProtocolsFromStorage();
                }
                set
                {
                    if (!Object.ReferenceEquals(_protocols, value))
                    {
                        // Because of the reference check, assigning the same instance raises
                        // nothing. A fresh collection from ReadProtocolsFromStorage is a new
                        // reference and does notify.
                        _protocols = value;
                        OnPropertyChanged("Protocols");
                    }
                }
            }

            public ObservableCollection<Protocol> PackageProtocols { get; protected set; }

            RelayCommand _importMethodsCommand;
            public ICommand ImportMethodsCommand
            {
                get
                {
                    // Commands are created on first access and reused, so every binding gets the
                    // same instance.
                    if (_importMethodsCommand == null) _importMethodsCommand = new RelayCommand(p => ExecuteImportMethods(p), p => CanExecuteImportMethods(p));
                    return _importMethodsCommand;
                }
            }

            public virtual bool CanExecuteImportMethods(object parameter)
            {
                return true;
            }

            public virtual void ExecuteImportMethods(object parameter)
            {
                // empty for design-time ViewModel
            }

            RelayCommand _cancelImportMethodsCommand;
            public ICommand CancelImportMethodsCommand
            {
                get
                {
                    if (_cancelImportMethodsCommand == null) _cancelImportMethodsCommand = new RelayCommand(p => ExecuteCancelImportMethods(p), p => CanExecuteCancelImportMethods(p));
                    return _cancelImportMethodsCommand;
                }
            }

            public virtual bool CanExecuteCancelImportMethods(object parameter)
            {
                return true;
            }

            public virtual void ExecuteCancelImportMethods(object parameter)
            {
                // empty for design-time ViewModel
            }

            RelayCommand _openMethodImportDialogCommand;
            public ICommand OpenMethodImportDialogCommand
            {
                get
                {
                    if (_openMethodImportDialogCommand == null) _openMethodImportDialogCommand = new RelayCommand(p => ExecuteOpenMethodImportDialog(p), p => CanExecuteOpenMethodImportDialog(p));
                    return _openMethodImportDialogCommand;
                }
            }

            public virtual bool CanExecuteOpenMethodImportDialog(object parameter)
            {
                return true;
            }

            public virtual void ExecuteOpenMethodImportDialog(object parameter)
            {
                FileSelectViewModel vm = CreateSelectFileDialog();
                // Nothing is imported unless DisplayDialogBox returns true.
                if (DialogService.DisplayDialogBox(DialogStatus.SaveDataToFile, Resources.ImportMethodFileOpenDialogTitle, vm, false, this))
                {
                    SelectedPackageFileName = vm.SelectedFile.Name;
                    try
                    {
                        // Reading the package, importing and showing the message all sit in one
                        // try. A failure at any of these steps is shown with the package-open
                        // error and leaves IsImportedPackage true.
                        var package = Serialization.FromFile<Package>(vm.SelectedPath);
                        var protocolCount = ImportProtocols(package);
                        // Example: a package whose protocols all lack both the service and
                        // maintenance flags yields 0. With ImportAnyPackageIsEnabled it is then
                        // imported whole; with the flag off nothing is stored, but the success
                        // message still appears.
                        if (protocolCount <= 0 && ImportAnyPackageIsEnabled)
                        {// file could have already been imported (still test configurations that arent supposed to be visible but they should be editable) or 
                         // no protocols in package (feed  configuration) silently import the package
                            Instrument.Connection.StorageHelper.Import(package);
                        }
                        DialogService.ShowMessageBox(string.Format(Resources.ImportedPackageMessage, package.Name), Resources.ImportedPackageTitle, MessageBoxButton.OK, MessageBoxImage.Information, this);
                        IsImportedPackage = false;
                    }
                    catch (Exception ex)
                    {
                        ShowError(Resources.PackageOpenErrorMessage, ex);
                    }
                }
            }

            /// <summary>
            /// Returns how many protocols carried the ServiceProtocol or Maintenance flag; those
            /// are listed in PackageProtocols and handed to ImportProtocol one by one. The count
            /// also includes protocols whose ImportProtocol call failed or was refused, since that
            /// method reports errors itself and returns nothing. For a package with three items,
            /// two of them protocols and one of those flagged Maintenance, the result is 1.
            /// </summary>
            protected int ImportProtocols(Package package)
            {
                int count = 0;
                var items = package.Items.Values;
                IsImportedPackage = true;
                IEnumerable<Protocol> protocols = GetProtocols(items);
                // Cleared on every import so it lists only the current package.
                PackageProtocols.Clear();
                foreach (var protocol in protocols)
                {
                    if (protocol.Attributes.HasFlag(ProtocolAttributes.ServiceProtocol) || protocol.Attributes.HasFlag(ProtocolAttributes.Maintenance))
                    {
                        PackageProtocols.Add(protocol);
                        ImportProtocol(protocol);
                        count++;
                    }
                }
                return count;
            }

            private bool isImportedPackage;
            public bool IsImportedPackage { 
                get { return isImportedPackage; } 
                set 
                {
                    if (isImportedPackage != value)
                    {

                        isImportedPackage = value;
                        OnPropertyChanged("IsImportedPackage"); 
                    }
                } 
            }

            public bool IsTestCodeEnabled { get; set; }

            private string selectedPackageFileName;
            public string SelectedPackageFileName
            {
                get
                {
                    return selectedPackageFileName;
                }
                set
                {
                    if (selectedPackageFileName != value)
                    {
                        selectedPackageFileName = value;
                        OnPropertyChanged("SelectedPackageFileName");
                    }
                }
            }

            public bool ImportAnyPackageIsEnabled { get; set; }

            /// <summary>
            /// Virtual source for Protocols; the base version returns the filtered service and
            /// maintenance list.
            /// </summary>
            protected virtual ObservableCollection<Protocol> ReadProtocolsFromStorage()
            {
                return ReadServiceProtocols();
            }

            /// <summary>
            /// Combines protocols stored under the instrument proxy ID with those stored under the
            /// type ID computed for StoredItem. It then keeps only those flagged ServiceProtocol or
            /// Maintenance.
            /// </summary>
            public ObservableCollection<Protocol> ReadServiceProtocols()
            {
                StorageHelper helper = Instrument.Connection.StorageHelper;

                var items = helper.RetrieveObjects<Valvabex.Protocols.Protocol>(Instrument.Connection.InstrumentProxyID);
                var instrumentProtocols = helper.RetrieveObjects<Valvabex.Protocols.Protocol>(Valvabex.StorageManager.Contracts.StoredItem.GetTypeID(typeof(Valvabex.StorageManager.Contracts.StoredItem)));
                items.AddRange(instrumentProtocols);
                var filteredProtocols = items.FindAll(p => p.Attributes.HasFlag(ProtocolAttributes.ServiceProtocol) || p.Attributes.HasFlag(ProtocolAttributes.Maintenance));
                // The TestCode entry is added after filtering, so it appears even though its only
                // attribute is TestConfiguration. It exists only in this returned list and is not
                // stored.
                if (IsTestCodeEnabled)
                {
                    Protocol testCodeProtocol = new Protocol() { Name = "TestCode", DisplayName = "TestCode" };
                    testCodeProtocol.MetaData.Description = "Service protocol to run test scripts";
                    testCodeProtocol.Attributes = ProtocolAttributes.TestConfiguration;
                    filteredProtocols.Add(testCodeProtocol);
                }

                return new ObservableCollection<Protocol>(filteredProtocols);
            }

            protected FileSelectViewModel CreateSelectFileDialog()
            {
                FileSelectViewModel vm = new FileSelectViewModel(this);
                vm.HelpParameter = "FileSelect";
                DirectoryInfo appData = new DirectoryInfo(Environment.GetFolderPath(Environment.SpecialFolder.ProgramFilesX86));
                vm.SelectedPath = "Drive:\\";

                return vm;
            }

            /// <summary>
            /// Items are matched by the storage type ID of Protocol and converted lazily, so
            /// conversion happens as the caller enumerates.
            /// </summary>
            protected static IEnumerable<Protocol> GetProtocols(IEnumerable<IStoredItem> items)
            {
                var protocolTypeID = StoredItem.GetTypeID(typeof(Protocol));
                return items.Where(i => i.TypeID == protocolTypeID).Select(i => i.As<Protocol>());
            }

            protected bool CanOverwrite(
                Protocol existingProtocol,
                Protocol newProtocol)
            {
                return true;
            }

            /// <summary>
            /// The lookup reads Protocols, which queries storage, and takes the first protocol that
            /// matches by ID or by name.
            /// </summary>
            protected virtual void ImportProtocol(Protocol protocol)
            {
                var name = "";
                try
                {
                    name = protocol.Name;
                    var retrievedProtocol = Protocols.Where(p => p.ID == protocol.ID || p.Name == protocol.Name).FirstOrDefault();

                    // Perform some error checking
                    if (retrievedProtocol != null)
                    {
                        // Cases: the same ID with a new name logs a rename; a different ID with
                        // the same name logs a duplicate and is still stored; the same ID is an
                        // overwrite and needs CanOverwrite to agree.
                        bool sameID = (retrievedProtocol.ID == protocol.ID);
                        bool sameName = (retrievedProtocol.Name == protocol.Name);
                        bool name_change = (sameID == true && sameName == false);
                        bool dup = (sameID == false && sameName == true);
                        bool overwrite = sameID;
                        if (name_change == true)
                        {
                            Logger.Warn($"Import renames { retrievedProtocol.Name } {retrievedProtocol.ID} to { protocol.Name }");
                        }
                        if (dup == true)
                        {
                            Logger.Warn($"Import duplicates { retrievedProtocol.Name } {retrievedProtocol.ID} to { protocol.Name } {protocol.ID}");
                        }
                        if (overwrite == true)
                        {
                            // A refusal returns from inside the try, which also skips the
                            // Protocols refresh at the end.
                            if (CanOverwrite(retrievedProtocol, protocol) == false)
                                return;
                        }
                    }
                    // A separate storage client on the instrument's volume is opened for each
                    // protocol. The stored item is parented to the instrument proxy ID, which is
                    // one of the IDs ReadServiceProtocols reads from.
                    var client = new Valvabex.StorageManager.Client(Instrument.Connection.VolumeName);
                    client.Connect();
                    var storedItem = new StoredItem(protocol) { Name = protocol.Name };
                    storedItem.ParentID = Instrument.Connection.InstrumentProxyID;
                    storedItem.PopulateTags(protocol);
                    client.Store(storedItem);
                    client.Disconnect();
                    // The audit record is written only after Store returns; a failed store goes to
                    // the catch and leaves no success record.
                    Instrument.Connection.CreateAuditRecord("Imported protocol", String.Format("{0} {1}", protocol.Name, protocol.MetaData.Versioning), AuditItemOperationResult.Success);
                }
                catch (Exception ex)
                {
                    // name is captured before any other step so the error can name the protocol
                    // that failed.
                    ShowError(Valvabex.UI.ViewModels.Common.Properties.Resources.FailedToImportProtocol + "'" + name + "'", ex);
                }
                // Assigning a freshly read list raises PropertyChanged for Protocols after both
                // success and failure.
                this.Protocols = ReadProtocolsFromStorage();
            }
        }
    }
