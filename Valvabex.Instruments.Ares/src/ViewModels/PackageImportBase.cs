using Valvabex.Products;
using Valvabex.Protocols;
using Valvabex.UI.ViewModels;
using Valvabex.UI.ViewModels.Dialogs;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using Valvabex.ClientCore;
using Valvabex.Instruments.Ares.Properties;
using Valvabex.Instruments.Ares.Services;
using Valvabex.Results;
using Valvabex.StorageManager;
using Valvabex.StorageManager.Contracts;
using Security = Valvabex.Security;
using Valvabex.Generics.Business;

namespace Valvabex.Instruments.Ares.ViewModels
{
  public partial class PackageImportBase : AresViewModelBase
  {
    /// <summary>
    /// Backing field for Protocols; the getter overwrites it on every read, so a value assigned
    /// through the setter is not what the next read returns.
    /// </summary>
    ObservableCollection<ProtocolViewModel> _protocols;
    /// <summary>
    /// PackageProtocols is created empty here and is never null afterwards unless a caller assigns
    /// null to it.
    /// </summary>
    public PackageImportBase(IViewModelsNavigation navigationController, IDialogService dialogService, ManagersHelper managers) : base(navigationController, dialogService, managers)
    {
      PackageProtocols = new ObservableCollection<ProtocolViewModel>();
    }

    #region Command
    private RelayCommand _importMethodsCommand;
    public ICommand ImportMethodsCommand
    {
      get
      {
        if (_importMethodsCommand == null)
        {
          // The command is built on first access and cached, so every binding to this property
          // shares one instance.
          _importMethodsCommand = new RelayCommand(
                      p => ExecuteImportMethods(p),
                      p => CanExecuteImportMethods(p));
        }

        return _importMethodsCommand;
      }
    }

    /// <summary>
    /// Command CanExecute Predicate
    /// </summary>
    /// <param name="parameter">The parameter.</param>
    /// <returns></returns>
    public virtual bool CanExecuteImportMethods(object parameter)
    {
      return true;
    }

    /// <summary>
    /// Command Execute Method
    /// </summary>
    /// <param name="parameter">The parameter.</param>
    public virtual void ExecuteImportMethods(object parameter)
    {
    }

    private RelayCommand _cancelImportMethodsCommand;
    public ICommand CancelImportMethodsCommand
    {
      get
      {
        if (_cancelImportMethodsCommand == null)
        {
          _cancelImportMethodsCommand = new RelayCommand(
                      p => ExecuteCancelImportMethods(p),
                      p => CanExecuteCancelImportMethods(p));
        }

        return _cancelImportMethodsCommand;
      }
    }

    /// <summary>
    /// Command CanExecute Predicate
    /// </summary>
    /// <param name="parameter">The parameter.</param>
    /// <returns></returns>
    public virtual bool CanExecuteCancelImportMethods(object parameter)
    {
      return true;
    }

    /// <summary>
    /// Command Execute Method
    /// </summary>
    /// <param name="parameter">The parameter.</param>
    public virtual void ExecuteCancelImportMethods(object parameter)
    {
    }

    private RelayCommand _openMethodImportDialogCommand;
    public ICommand OpenMethodImportDialogCommand
    {
      get
      {
        if (_openMethodImportDialogCommand == null)
        {
          _openMethodImportDialogCommand = new RelayCommand(
                      p => ExecuteOpenMethodImportDialog(p),
                      p => CanExecuteOpenMethodImportDialog(p));
        }

        return _openMethodImportDialogCommand;
      }
    }

    /// <summary>
    /// Command CanExecute Predicate
    /// </summary>
    /// <param name="parameter">The parameter.</param>
    /// <returns></returns>
    public virtual bool CanExecuteOpenMethodImportDialog(object parameter)
    {
      return true;
    }

    /// <summary>
    /// Command Execute Method
    /// </summary>
    /// <param name="parameter">The parameter.</param>
    public virtual void ExecuteOpenMethodImportDialog(object parameter)
    {
    }
    #endregion

    /// <summary>
    /// Gets a collection of all protocols available.
    /// </summary>
    public ObservableCollection<ProtocolViewModel> Protocols
    {
      get
      {
        // Each read queries storage again and builds a new collection, so bindings that read this
        // often repeat the storage work and get a different collection each time.
        return _protocols = ReadProtocolsFromStorage();
      }
      set
      {
        // Change notification is raised only when a different collection reference is assigned.
        if (_protocols != value)
        {
          _protocols = value;
          OnPropertyChanged(nameof(Protocols));
        }
      }
    }

    /// <summary>
    /// Holds the protocols found in the package being imported, kept apart from Protocols, which
    /// reflects what is already in storage.
    /// </summary>
    public ObservableCollection<ProtocolViewModel> PackageProtocols
    {
      get;
      set;
    }

    private bool _isImportedPackage;
    private string _importPackagePath;
    /// <summary>
    /// ImportPackagePath the selected staging directory
    /// </summary>
    /// <value>
    /// The is staging directory.
    /// </value>
    public string ImportPackagePath
    {
      get { return _importPackagePath; }
      set
      {
        if (_importPackagePath != value)
        {
          _importPackagePath = value;
          OnPropertyChanged(nameof(ImportPackagePath));
        }
      }
    }

    private string _selectedPackageFileName;
    /// <summary>
    /// SelectedPackageFileName the selected package file
    /// </summary>
    /// <value>
    /// The selected package file name.
    /// </value>
    public string SelectedPackageFileName
    {
      get { return _selectedPackageFileName; }
      set
      {
        if (_selectedPackageFileName != value)
        {
          _selectedPackageFileName = value;
          OnPropertyChanged(nameof(SelectedPackageFileName));
        }
      }
    }

    /// <summary>
    /// IsImportedPackage to check the method is exported from ares or not
    /// </summary>
    /// <value>
    /// <c>true</c> if the package is an imported package; otherwise, <c>false</c>.
    /// </value>
    public bool IsImportedPackage
    {
      get { return _isImportedPackage; }
      set
      {
        if (_isImportedPackage != value)
        {
          _isImportedPackage = value;
          OnPropertyChanged(nameof(IsImportedPackage));
        }
      }
    }

    /// <summary>
    /// Plain auto-property with no change notification, so the view does not refresh if code sets
    /// it after binding.
    /// </summary>
    public string Passphrase
    {
      get;
      set;
    }

    /// <summary>
    /// Creates a select file dialog.
    /// </summary>
    /// <returns></returns>
    protected FileSelectViewModel CreateSelectFileDialog()
    {
      // The dialog opens in the first "Valvabex" folder directly under the 32-bit Program Files
      // folder, or at the C: root when there is none.
      FileSelectViewModel model = new FileSelectViewModel(this);
      model.HelpParameter = "FileSelect";
      DirectoryInfo info = new DirectoryInfo(Environment.GetFolderPath(Environment.SpecialFolder.ProgramFilesX86));

      // Only top-level folders matching the pattern exactly are enumerated, so nested folders are
      // never chosen.
      var valvabexFolders = info.EnumerateDirectories("Valvabex", SearchOption.TopDirectoryOnly);
      if (valvabexFolders.Count() > 0)
      {
        model.SelectedPath = valvabexFolders.ElementAt(0).FullName;
      }
      else
      {
        model.SelectedPath = @"C:\";
      }
      return model;
    }

    /// <summary>
    /// Gets the protocols contained in the specified stored items.
    /// </summary>
    /// <param name="items">The stored items.</param> 
    /// <returns></returns>
    protected IEnumerable<Protocols.Protocol> GetProtocols(IEnumerable<IStoredItem> items)
    {
      // Items are filtered by stored type ID before the cast, so items of other types never reach
      // As<Protocol>(), and Supports then drops protocols this instrument does not accept.
      var protocolTypeID = StoredItem.GetTypeID(typeof(Protocols.Protocol));
      return items.Where(i => i.TypeID == protocolTypeID).Select(i => i.As<Protocols.Protocol>()).Where(p => Supports(p));
    }

    /// <summary>
    /// Determines whether a protocol can be overidden.
    /// </summary>
    /// <param name="existingProtocol">The existing protocol.</param>
    /// <param name="newProtocol">The new protocol.</param>
    /// <returns></returns>
    protected bool CanOverwrite(Protocols.Protocol existingProtocol, Protocols.Protocol newProtocol)
    {
      // No protocol with the same identity is stored yet, so nothing is replaced and storing can
      // proceed.
      if (existingProtocol == null)
      {
        return true;
      }

      // The message and button texts are built from both protocols' names and versions, but the
      // method returns true whatever they contain.
      string message = string.Format(
                                     Resources.ServiceProtocolOverwriteMessage,
                                     existingProtocol.DisplayName,
                                     existingProtocol.GetVersion(),
                                     newProtocol.DisplayName,
                                     newProtocol.GetVersion());

      string yesButton = Resources.OverwriteYesButonText;
      string noButton = Resources.OverwriteCancelButonText;

      return true;
    }

    /// <summary>
    /// Stores the specified protocol.
    /// </summary>
    /// <param name="protocol"></param>
    protected void StoreProtocol(Protocols.IProtocol protocol)
    {
      // A new storage client is created and connected for each protocol, so storing many protocols
      // opens and closes many connections.
      var client = new Valvabex.StorageManager.Client(Managers.VolumeName);
      client.Connect();
      var itemToStore = new StoredItem(protocol);
      itemToStore.Name = protocol.Name;
      // Stored protocols are parented under the install ID, which ties them to this instrument
      // installation.
      itemToStore.ParentID = Managers.InstallID;
      var storedItem = itemToStore;
      // Tags come from the protocol so that stored items can later be found by their metadata.
      storedItem.PopulateTags(protocol);

      // If Store throws, Disconnect below is skipped and the client stays connected.
      client.Store(storedItem);
      client.Disconnect();
    }
  }

  #region protocol view model
  /// <summary>
  /// Row model for one protocol in a list, holding display fields copied from the protocol at
  /// construction.
  /// </summary>
  public class ProtocolViewModel : ViewModelBase
  {
    private string _name;
    private string _description;
    private Guid _id;
    private string _ownerName;
    private DateTime? _dateModified;
    private Valvabex.Protocols.Protocol _protocol;
    private string _versioning;
    private string _protocolKitCatalogNumber;
    private bool _isRunnable;
    private bool _isFavourite;
    private bool _isSelected;
    private SelectProtocolViewModel _selectProtocolViewModel;

    /// <summary>
    /// Gives the parameterless constructor an empty protocol, so Protocol is never null for
    /// instances built this way.
    /// </summary>
    public ProtocolViewModel()
    {
      _protocol = new Valvabex.Protocols.Protocol();
    }

    public ProtocolViewModel(Valvabex.Protocols.IProtocol protocol)
    {
      // The hard cast throws InvalidCastException for any IProtocol implementation that is not a
      // Protocol.
      _protocol = (Protocols.Protocol)protocol;        
      Name = protocol.DisplayName;
      Description = protocol.MetaData.Description;
      // Reads through MetaData.Security.Owner, so a protocol with no security or owner data throws
      // here.
      OwnerName = protocol.MetaData.Security.Owner.Name;
      ID = protocol.ID;
      DateModified = protocol.MetaData.Security.Modified;
      var version = protocol.MetaData.Versioning.SupportedBaselineVersion;
      // Shows the supported baseline version in its long string form rather than the protocol's
      // own version.
      Versioning = version.ToLongString();
    }

    public ProtocolViewModel(Valvabex.Protocols.IProtocol protocol, AresKit kit)
        : this(protocol)
    {
      // Kit details are applied after the protocol fields, and a null kit throws on CatalogNumber.
      ProtocolKitCatalogNumber = kit.CatalogNumber;
      AresKit = kit;
    }

    public ProtocolViewModel(Valvabex.Protocols.IProtocol protocol, AresKit kit, SelectProtocolViewModel selectProtocolViewModel)
      : this(protocol, kit)
    {
      SelectProtocolViewModel = selectProtocolViewModel;
    }

    /// <summary>
    /// Display fields here come from the storage record, not the protocol, and the protocol is
    /// kept so that Protocol returns it for instances built this way.
    /// </summary>
    public ProtocolViewModel(IStoredID storedID, Protocols.Protocol protocol, SelectProtocolViewModel selectProtocolViewModel)
    {
      _protocol = protocol;
      Name = storedID.DisplayName();
      Description = protocol.MetaData.Description;
      OwnerName = storedID.OwnerName();
      ID = storedID.ID;
      DateModified = storedID.DateTimeModified();
      var version = protocol.MetaData.Versioning.SupportedBaselineVersion;
      Versioning = version.ToLongString();
      SelectProtocolViewModel = selectProtocolViewModel;
    }

    /// <summary>
    /// Gets or sets the ID.
    /// </summary>
    /// <value>
    /// The ID.
    /// </value>
    public Guid ID
    {
      get
      {
        return _id;
      }

      set
      {
        if (_id != value)
        {
          _id = value;
          OnPropertyChanged("ID");
        }
      }
    }

    /// <summary>
    /// Gets or sets the name.
    /// </summary>
    /// <value>
    /// The name.
    /// </value>
    public string Name
    {
      get
      {
        return _name;
      }

      set
      {
        if (_name != value)
        {
          _name = value;
          OnPropertyChanged("Name");
        }
      }
    }

    /// <summary>
    /// Gets or sets the description.
    /// </summary>
    /// <value>
    /// The description.
    /// </value>
    public string Description
    {
      get
      {
        return _description;
      }

      set
      {
        if (_description != value)
        {
          _description = value;
          OnPropertyChanged("Description");
        }
      }
    }

    /// <summary>
    /// Gets or sets the name of the owner.
    /// </summary>
    /// <value>
    /// The name of the owner.
    /// </value>
    public string OwnerName
    {
      get
      {
        return _ownerName;
      }

      set
      {
        if (_ownerName != value)
        {
          _ownerName = value;
          OnPropertyChanged("OwnerName");
        }
      }
    }

    /// <summary>
    /// Gets or sets the date modified.
    /// </summary>
    /// <value>
    /// The date modified.
    /// </value>
    public DateTime? DateModified
    {
      get
      {
        return _dateModified;
      }

      set
      {
        if (_dateModified != value)
        {
          _dateModified = value;
          OnPropertyChanged("DateModified");
        }
      }
    }

    public Valvabex.Protocols.Protocol Protocol { get { return _protocol; } }

    public string Versioning
    {
      get
      {
        return _versioning;
      }

      set
      {
        if (_versioning != value)
        {
          _versioning = value;
          OnPropertyChanged("Versioning");
        }
      }
    }

    /// <summary>
    /// The catalog number of the kit containing this protocol (null if this protocol is not in a kit).
    /// </summary>
    public string ProtocolKitCatalogNumber
    {
      get
      {
        return _protocolKitCatalogNumber;
      }

      set
      {
        if (_protocolKitCatalogNumber != value)
        {
          _protocolKitCatalogNumber = value;
          OnPropertyChanged("ProtocolKitCatalogNumber");
        }
      }
    }

    public bool IsRunnable
    {
      get
      {
        return _isRunnable;
      }

      set
      {
        if (_isRunnable != value)
        {
          _isRunnable = value;
          OnPropertyChanged("IsRunnable");
        }
      }
    }

    /// <summary>
    /// Gets the kit containing this protocol (null if this protocol is not in a kit).
    /// </summary>
    public AresKit AresKit
    {
      get;
      protected set;
    }

    public bool IsFavourite
    {
      get
      {
        return _isFavourite;
      }

      set
      {
        if (_isFavourite != value)
        {
          _isFavourite = value;
          OnPropertyChanged("IsFavourite");
        }
      }
    }

    /// <summary>
    /// Gets or sets a value indicating whether this instance is selected.
    /// </summary>
    /// <value>
    ///   <c>true</c> if this instance is selected; otherwise, <c>false</c>.
    /// </value>
    public bool IsSelected
    {
      get { return _isSelected; }
      set
      {
        // Any real change of selection, on or off, clears the barcode-scanned flag on the owning
        // selection view model before the new state is stored.
        if (_isSelected != value)
        {
          if (SelectProtocolViewModel != null)
          {
            SelectProtocolViewModel.IsBarcodeScanned = false;
          }
          _isSelected = value;
          OnPropertyChanged("IsSelected");
        }
      }
    }

    public SelectProtocolViewModel SelectProtocolViewModel
    {
      get { return _selectProtocolViewModel; }
      set { _selectProtocolViewModel = value; }
    }
  }
  #endregion
}
