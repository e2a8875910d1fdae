/*
 * Wraps a protocol that can come from a live IProtocol, from a stored item or from only a stored
 * ID, and exposes its name, metadata and top-level operations for editing. LoadBaseProperties
 * copies values straight into backing fields, so loading raises no change notifications and does
 * not mark the model modified. The Operations collection is mirrored into RootStep's step list by
 * OperationCollectionChanged unless a load is in progress, and IsLoading also suppresses every
 * IsModified change. Save first pushes edited state back into the protocol through
 * UpdateEditableProtocol, then wraps it in a stored item with its tags and writes it through a
 * storage client. Validity combines the Validator's own checks with a recursive scan for invalid
 * operations, and while IsEditing is true most property changes re-raise IsValid and Error.
 */
using Valvabex.ClientCore;
using Valvabex.Protocols;
using Valvabex.StorageManager;
using Valvabex.StorageManager.Contracts;
using Valvabex.Protocols.Sequencer;
using Valvabex.UI.Common;
using Valvabex.UI.InstrumentViewModel;
using Valvabex.UI.ViewModels;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using System.Windows.Input;

namespace Valvabex.UI.ViewModels
{
    using Client = Valvabex.StorageManager.Client;

    public class ProtocolViewModel : ViewModelBase, IDataValidation, IDataErrorInfo, IEditorValidationService
    {
        string _name = null;
        string _displayname = null;
        string _description = null;
        ObservableCollection<IProtocolOperation> _operations = null;
        string _ownerName = null;
        DateTime? _dateModified = null;
        bool _isFavourite = false;
        string _version = null;
        bool _isModified = false;
        bool _isEditing = false;
        bool _isLoading = false;
        bool _isNew = false;
        IProtocol _protocol = null;
        Validator _validator = null;

        RelayCommand _openErrorMessageCommand = null;
        private TimeSpan _estimatedDuration = TimeSpan.Zero;
        private bool _isSelected;
        private string _userInfo;

        /// <summary>
        /// The new protocol's name is not copied into Name, because LoadBaseProperties is not
        /// called here, so Name, DisplayName and Description stay null.
        /// </summary>
        public ProtocolViewModel()
        {
            Protocol = CreateNewProtocol();

            IsNew = true;
        }

        /// <summary>
        /// A null argument gives a new protocol with IsNew set. Because StoredProtocol is null,
        /// LoadBaseProperties takes the owner and modified date from the protocol's own security
        /// metadata.
        /// </summary>
        public ProtocolViewModel(IProtocol protocol)
        {
            IsNew = protocol == null;
            Protocol = protocol ?? CreateNewProtocol();
            LoadBaseProperties();
        }
        

        /// <summary>
        /// For a non-null stored item, Protocol stays null and LoadBaseProperties reads from the
        /// item. The full protocol is only built later, for example by
        /// StyledProtocolViewModel.LoadOperations.
        /// </summary>
        public ProtocolViewModel(IStoredItem storedProtocol)
        {
            StoredProtocol = storedProtocol;
            IsNew = storedProtocol == null;

            if (IsNew)
                Protocol = CreateNewProtocol();
            LoadBaseProperties();
        }


        /// <summary>
        /// For a non-null ID, both Protocol and StoredProtocol stay null, so LoadBaseProperties
        /// falls through to its third branch and reads the ID's tags.
        /// </summary>
        public ProtocolViewModel(IStoredID storedProtocolID)
        {
            StoredProtocolID = storedProtocolID;
            IsNew = storedProtocolID == null;
            if (IsNew)
                Protocol = CreateNewProtocol();

            LoadBaseProperties();
        }

        /// <summary>
        /// A change to Name or Description sets IsModified first. That assignment is itself dropped
        /// while IsLoading is true. IsValid, Error and EstimatedDuration are excluded from the
        /// re-check, because InvalidateStatus raises IsValid and Error through this same method and
        /// would otherwise recurse without end.
        /// </summary>
        protected override void OnPropertyChanged(string propertyName)
        {
            if (propertyName == nameof(Name) || propertyName == nameof(Description))
                IsModified = true;

            base.OnPropertyChanged(propertyName);

            if (IsEditing && (propertyName != nameof(IsValid) && propertyName != nameof(Error) && propertyName != nameof(EstimatedDuration)))
                InvalidateStatus();
        }

        /// <summary>
        /// The setter raises no PropertyChanged. It only calls the OnProtocolChanged hook, which
        /// subclasses can override to react to a replaced protocol.
        /// </summary>
        public IProtocol Protocol
        {
            get { return _protocol; }
            protected set
            {
                _protocol = value;
                OnProtocolChanged();
            }
        }

        /// <summary>
        /// The ID is taken from the live protocol first, then the stored item, then the stored ID.
        /// If none of them is set, the result is Guid.Empty.
        /// </summary>
        public Guid ID
        {
            get
            {
                if (Protocol != null)
                    return Protocol.ID;
                if (StoredProtocol != null)
                    return StoredProtocol.ID;
                if (StoredProtocolID != null)
                    return StoredProtocolID.ID;

                return Guid.Empty;
            }
        }

        public Guid? ParentID { get; set; }

        public string Name
        {
            get { return _name; }
            set
            {
                if (_name != value)
                {
                    _name = value;
                    OnPropertyChanged(nameof(Name));
                }
            }
        }

        /// <summary>
        /// The getter falls back to _name when the display name is null, empty or whitespace. For
        /// example, with _displayname "  " and _name "Assay A" the result is "Assay A". Setting
        /// Name raises no DisplayName change, so a bound display name can go stale.
        /// </summary>
        public string DisplayName
        {
            get
            {
                if (!string.IsNullOrWhiteSpace(_displayname))
                    return _displayname;

                return _name;
            }
            set
            {
                if (_displayname != value)
                {
                    _displayname = value;
                    OnPropertyChanged(nameof(DisplayName));
                }
            }
        }

        public string Description
        {
            get { return _description; }
            set
            {
                if (_description != value)
                {
                    _description = value;
                    OnPropertyChanged(nameof(Description));
                }
            }
        }

        public string OwnerName
        {
            get { return _ownerName; }
            set
            {
                if (_ownerName != value)
                {
                    _ownerName = value;
                    OnPropertyChanged(nameof(OwnerName));
                }
            }
        }

        public DateTime? DateModified
        {
            get { return _dateModified; }
            set
            {
                if (_dateModified != value)
                {
                    _dateModified = value;
                    OnPropertyChanged(nameof(DateModified));
                }
            }
        }

        public bool IsFavourite
        {
            get { return _isFavourite; }
            set
            {
                if (_isFavourite != value)
                {
                    _isFavourite = value;
                    OnPropertyChanged(nameof(IsFavourite));
                }
            }
        }

        /// <summary>
        /// These are worked out on every read and raise no change notifications, so the UI sees new
        /// values only when it reads them again.
        /// </summary>
        public bool IsEditable => CanEditProtocol();
        public bool IsRemovable => CanDeleteProtocol();

        /// <summary>
        /// The collection is created on first access, and the handler is attached exactly once at
        /// that point. With no setter, every later add, remove or clear goes through
        /// OperationCollectionChanged.
        /// </summary>
        public ObservableCollection<IProtocolOperation> Operations
        {
            get
            {
                if (_operations == null)
                {
                    _operations = new ObservableCollection<IProtocolOperation>();
                    _operations.CollectionChanged += OperationCollectionChanged;
                }

                return _operations;
            }
        }

        public string Version
        {
            get { return _version; }
            set
            {
                if (_version != value)
                {
                    _version = value;
                    OnPropertyChanged(nameof(Version));
                }
            }
        }

        public ContainerStep RootStep { get; set; }
        public Dictionary<object, Type> OperationViewModelDictionary { get; set; }

        /// <summary>
        /// While IsLoading is true, both true and false assignments are ignored, so loading and
        /// mirroring can neither mark the model dirty nor clear a dirty flag.
        /// </summary>
        public bool IsModified
        {
            get { return _isModified; }
            set
            {
                if (_isModified != value && IsLoading == false)
                {
                    _isModified = value;
                    OnPropertyChanged(nameof(IsModified));
                }
            }
        }

        public bool IsEditing
        {
            get { return _isEditing; }
            set
            {
                if (_isEditing != value)
                {
                    _isEditing = value;
                    OnPropertyChanged(nameof(IsEditing));
                }
            }
        }

        /// <summary>
        /// These flags come from the live protocol when there is one, otherwise from the stored
        /// item's or stored ID's attribute tags.
        /// </summary>
        public bool IsInternal => IsProtocolAttribute(ProtocolAttributes.InstrumentInternal);
        public bool IsSmart => IsProtocolAttribute(ProtocolAttributes.Smart);
        public bool IsQuickRead => IsProtocolAttribute(ProtocolAttributes.QuickRead);

        public bool IsNew
        {
            get { return _isNew; }
            set
            {
                if (_isNew != value)
                {
                    _isNew = value;
                    OnPropertyChanged(nameof(IsNew));
                }
            }
        }

        public bool IsLoading
        {
            get { return _isLoading; }
            protected set
            {
                if (_isLoading != value)
                {
                    _isLoading = value;
                    OnPropertyChanged(nameof(IsLoading));
                }
            }
        }

        /// <summary>
        /// The Validator is created on first use and bound to this instance, so subclasses can
        /// replace it through the protected setter before it is read.
        /// </summary>
        public Validator Validator
        {
            get
            {
                if (_validator == null)
                    _validator = new Validator(this);

                return _validator;
            }
            protected set { _validator = value; }
        }

        /// <summary>
        /// The constructors set at most one of these two.
        /// </summary>
        protected IStoredItem StoredProtocol { get; set; }
        protected IStoredID StoredProtocolID { get; set; }

        public TimeSpan EstimatedDuration
        {
            get { return _estimatedDuration; }
            set
            {
                if (_estimatedDuration != value)
                {
                    _estimatedDuration = value;
                    OnPropertyChanged(nameof(EstimatedDuration));
                }
            }
        }

        public bool IsSelected
        {
            get { return _isSelected; }
            set
            {
                if (_isSelected != value)
                {
                    _isSelected = value;
                    OnPropertyChanged(nameof(IsSelected));
                }
            }
        }

        public string UserInfo
        {
            get { return _userInfo; }
            set
            {
                if (_userInfo != value)
                {
                    _userInfo = value;
                    OnPropertyChanged(nameof(UserInfo));
                }
            }
        }

        #region methods
        /// <summary>
        /// Resetting IsModified here means a fresh protocol starts clean. The returned protocol
        /// only takes effect once the caller assigns it to Protocol.
        /// </summary>
        public virtual IProtocol CreateNewProtocol()
        {
            IsModified = false;
            return new Protocol { Name = "New Protocol" };
        }

        /// <summary>
        /// A new client is opened for each save. If the model is modified or being edited, the
        /// view-model state is written into Protocol before the protocol is wrapped in a stored
        /// item.
        /// </summary>
        public virtual void Save(string volumeName, bool isQuickReadProtocol = false)
        {
            var client = new Client(volumeName);
            client.Connect();

            if (IsModified || IsEditing)
                UpdateEditableProtocol();

            // Create a new stored item to store this protocol
            StoredItem storedItem = new StoredItem(Protocol, StoredItemAttributes.None)
            {
                Name = Name,
            };

            // When ParentID is null, the parent ID the StoredItem constructor sets is left
            // unchanged.
            if (ParentID != null)
                storedItem.ParentID = (Guid)ParentID;

            storedItem.PopulateTags(Protocol);
            // Any UserInfo tag from PopulateTags is removed first, so the value that gets stored
            // is the view model's _userInfo.
            if (storedItem.Tags.ContainsKey("UserInfo"))
                storedItem.Tags.Remove("UserInfo");
            storedItem.Tags.AddAsParameter("UserInfo", _userInfo);

            // The existing Attributes tag is read, QuickRead is OR-ed in and the result is written
            // back as an int. For example, Favourite becomes Favourite|QuickRead. This assumes
            // PopulateTags has added an Attributes tag.
            if (isQuickReadProtocol)
            {
                var attributes = storedItem.Tags["Attributes"].AsValueTypeOf<ProtocolAttributes>();
                attributes |= ProtocolAttributes.QuickRead;
                storedItem.Tags.AddAsParameter("Attributes", (int)attributes);
            }
            // If Store throws, Disconnect is skipped and IsModified stays true.
            client.Store(storedItem);
            client.Disconnect();

            IsModified = false;
        }

        /// <summary>
        /// Replacing Protocol gives the save a fresh protocol object. Setting Name marks the model
        /// modified, so Save calls UpdateEditableProtocol, which copies the current name,
        /// description and operations into it. ParentID is kept.
        /// </summary>
        public void SaveAs(string name, string volumeName)
        {
            Protocol = CreateNewProtocol();
            Name = name;
            DisplayName = name;

            Save(volumeName);
        }

        /// <summary>
        /// Unlike Save, this rewrites the item already stored under ID without going through
        /// UpdateEditableProtocol, and it leaves IsModified unchanged.
        /// </summary>
        public void SaveUserInfo(string volumeName)
        {
            var client = new Client(volumeName);
            client.Connect();

            StoredItem storedItem = null;
            client.Retrieve(ID, out storedItem);

            storedItem.PopulateTags(Protocol);
            if (storedItem.Tags.ContainsKey("UserInfo"))
                storedItem.Tags.Remove("UserInfo");
            storedItem.Tags.AddAsParameter("UserInfo", _userInfo);

            client.Store(storedItem);
            client.Disconnect();
        }

        /// <summary>
        /// Setting IsLoading makes OperationCollectionChanged skip mirroring into RootStep and drop
        /// the IsModified changes raised by Clear and Add. Steps whose type has no mapped view
        /// model are left out.
        /// </summary>
        public virtual void LoadOperations()
        {
            IsLoading = true;
            Operations.Clear();
            if (RootStep != null)
            {
                foreach (var step in RootStep.Steps)
                {
                    ProtocolOperationBase operation = GetOperation(step);
                    if (operation != null)
                        Operations.Add(operation);
                }
            }
            IsLoading = false;
        }

        /// <summary>
        /// The cast requires Protocol to be a Protocol instance. RootStep is rebuilt from scratch
        /// in the current order of Operations, and GetStep(true) is used here, unlike the
        /// GetStep(false) calls in the collection handler.
        /// </summary>
        public void UpdateEditableProtocol()
        {
            var prot = (Protocol as Protocol);
            
            prot.Name = Name;
            prot.DisplayName = DisplayName;
            prot.MetaData.Description = Description;

            if (RootStep == null)
                RootStep = new ContainerStep();
            else
                RootStep.RemoveAll();

            foreach (var operation in Operations)
            {
                var opb = operation as ProtocolOperationBase;
                RootStep.AddStep(opb.GetStep(true));
            }
            // GenerateCode is a hook that does nothing in this class; subclasses override it to
            // work on the rebuilt RootStep.
            GenerateCode();
        }

        public virtual void GenerateCode()
        {
        }

        /// <summary>
        /// Values go into backing fields rather than properties, so loading raises no notifications
        /// and cannot set IsModified.
        /// </summary>
        protected void LoadBaseProperties()
        {
            // Define all the base properties of a IProtocol
            if (Protocol != null)
            {
                _name = Protocol.Name;
                _displayname = Protocol.DisplayName;
                _description = Protocol.MetaData.Description;
                _version = Protocol.MetaData.Versioning.SupportedBaselineVersion.ToLongString();
                // When a stored item is also present, as after
                // StyledProtocolViewModel.LoadOperations, the owner and modified date loaded
                // earlier from the item are kept.
                if (StoredProtocol == null)
                {
                    _ownerName = Protocol.MetaData.Security.Owner.Name;
                    _dateModified = Protocol.MetaData.Security.Modified.ToLocalTime();
                }
                return;
            }

            //...otherwise define properties based on the stored protocol
            if (StoredProtocol != null)
            {
                _name = StoredProtocol.Name;
                _displayname = StoredProtocol.DisplayName();
                _description = StoredProtocol.Description();
                // The favourite flag and UserInfo are read only from stored sources; the
                // live-protocol branch leaves them unchanged.
                _isFavourite = IsStoredProtocolAttribute(ProtocolAttributes.Favourite);
                _ownerName = StoredProtocol.Owner.Name;
                _dateModified = StoredProtocol.TimeModified.ToLocalTime();
                return;
            }

            if (StoredProtocolID != null)
            {
                _name = StoredProtocolID.Name;
                _displayname = StoredProtocolID.DisplayName();
                _description = StoredProtocolID.Description();
                _isFavourite = IsStoredProtocolAttribute(ProtocolAttributes.Favourite);
                _ownerName = StoredProtocolID.OwnerName();
                _dateModified = StoredProtocolID.DateTimeModified().ToLocalTime();
                if (StoredProtocolID.Tags.ContainsKey("UserInfo"))
                    _userInfo = StoredProtocolID.Tags["UserInfo"].AsString;
            }
        }

        public virtual void UpdateEstimatedDuration(object parameters = null)
        { }

        /// <summary>
        /// The method recurses into containers and asks only leaf operations to re-estimate
        /// themselves. The foreach cast throws InvalidCastException if any item is not a
        /// ProtocolOperationBase.
        /// </summary>
        public virtual void UpdateOperationsEstimation(IEnumerable<IProtocolOperation> operations = null, object parameters = null)
        {
            if (operations == null)
                operations = Operations;

            foreach (ProtocolOperationBase operation in operations)
            {
                if (!operation.IsContainer)
                    operation.UpdateEstimatedDuration(parameters);
                else
                    UpdateOperationsEstimation(operation.Operations, parameters);
            }
        }

        /// <summary>
        /// The count is the number of top-level operations plus what each one reports from
        /// GetChildrenCount. For example, two top-level operations reporting 3 and 0 give 5.
        /// </summary>
        public int GetOperationsCount()
        {
            int count = Operations.Count;
            foreach (ProtocolOperationBase operation in Operations)
                count += operation.GetChildrenCount();

            return count;
        }

        /// <summary>
        /// The method walks up ParentOperation until it finds a top-level member. A grandchild of a
        /// top-level operation returns true after two steps up, and an operation with no ancestor
        /// in Operations returns false.
        /// </summary>
        public bool Contains(ProtocolOperationBase operation)
        {
            while (operation != null)
            {
                if (Operations.Contains(operation))
                    return true;
                operation = operation.ParentOperation;
            }
            return false;
        }
        #endregion

        #region ProfileViewModelBase
        protected virtual void OnProtocolChanged()
        {
        }

        /// <summary>
        /// The lookup uses the step's exact runtime type, so a subclass of a mapped step type is
        /// not matched. The dictionary must be set before any step is converted.
        /// </summary>
        protected virtual ProtocolOperationBase GetOperation(Step step)
        {
            var stepType = step.GetType();
            if (OperationViewModelDictionary.ContainsKey(step.GetType()))
            {
                object t = Activator.CreateInstance(OperationViewModelDictionary[stepType]);
                ProtocolOperationBase operation = t as ProtocolOperationBase;
                operation.Load(step);
                operation.Protocol = this;

                // Children that Load may have created are cleared and rebuilt through
                // AddOperations, which calls back into this method. Nested containers are
                // therefore converted recursively with the same mapping.
                var containerStep = step as ContainerStep;
                if (containerStep != null)
                {
                    // Create all sub operations..
                    operation.Operations.Clear();
                    AddOperations(operation, containerStep);
                }
                return operation;
            }
            return null;
        }

        /// <summary>
        /// Recursively create all children of an operation
        /// </summary>
        protected void AddOperations(ProtocolOperationBase operation, ContainerStep containerStep)
        {
            foreach (var step in containerStep.Steps)
            {
                // Steps with no mapped type come back null and are dropped, so a container can end
                // up with fewer children than it has steps.
                ProtocolOperationBase childOperation = GetOperation(step);
                if (childOperation != null)
                    operation.Operations.Add(childOperation);
            }
        }

        /// <summary>
        /// Editing and deleting follow the same rule: any of the SDS, InstrumentInternal or Smart
        /// attributes blocks them.
        /// </summary>
        protected virtual bool CanEditProtocol()
        {
            return (!IsProtocolAttribute(ProtocolAttributes.SDS) &&
                !IsProtocolAttribute(ProtocolAttributes.InstrumentInternal) &&
                !IsProtocolAttribute(ProtocolAttributes.Smart));
        }

        protected virtual bool CanDeleteProtocol()
        {
            return (!IsProtocolAttribute(ProtocolAttributes.SDS) &&
                !IsProtocolAttribute(ProtocolAttributes.InstrumentInternal) &&
                !IsProtocolAttribute(ProtocolAttributes.Smart));
        }

        // return true if the stored protocol is not null and its tags contain a key "Attributes" that includes ToCheck
        private bool IsStoredProtocolAttribute(ProtocolAttributes ToCheck)
        {
            // StoredProtocol takes precedence over StoredProtocolID. When neither is set, no
            // attribute is reported.
            if (StoredProtocol != null)
                return StoredProtocol.IsAttribute(ToCheck);
            else if (StoredProtocolID != null)
                return StoredProtocolID.IsAttribute(ToCheck);

            return false;
        }

        // return true if the protocol is not null and its attributes includes ToCheck, otherwise look at the stored protocol...
        private bool IsProtocolAttribute(ProtocolAttributes ToCheck)
        {
            // When a live protocol exists, only its flags count and stored tags are ignored.
            if (Protocol != null)
            {
                return Protocol.Attributes.HasFlag(ToCheck);
            }
            return IsStoredProtocolAttribute(ToCheck);
        }
        #endregion

        #region IEditorValidationService
#region OpenErrorMessageCommand

        /// <summary>
        /// The command is created once. Both delegates forward to virtual methods, so subclasses
        /// change its behaviour without replacing the command.
        /// </summary>
        public ICommand OpenErrorMessageCommand
        {
            get
            {
                if (_openErrorMessageCommand == null)
                {
                    _openErrorMessageCommand = new RelayCommand(
                        param => ExecuteOpenErrorMessageCommand(param),
                        param => this.CanExecuteOpenErrorMessageCommand(param));
                }
                return _openErrorMessageCommand;
            }
        }

        public virtual bool CanExecuteOpenErrorMessageCommand(object propertyName)
        {
            return true;
        }

        public virtual void ExecuteOpenErrorMessageCommand(object propertyName)
        {
        }
#endregion
#region IsValid/Error
        /// <summary>
        /// The operation scan runs only when the Validator passes, so a property error alone makes
        /// the protocol invalid.
        /// </summary>
        public virtual bool IsValid
        {
            get
            {
                bool valid = Validator.IsValid;

                if (valid)
                {
                    List<ProtocolOperationBase> invalidOperations = new List<ProtocolOperationBase>();
                    GetInvalidOperations(invalidOperations, Operations);
                    valid = invalidOperations.Count == 0;
                }

                return valid;
            }
        }

        /// <summary>
        /// The scan descends only into containers that are themselves invalid, so children of a
        /// valid container are not inspected. An invalid container with two invalid children adds
        /// three entries.
        /// </summary>
        public void GetInvalidOperations(List<ProtocolOperationBase> invalidOperations,
            ObservableCollection<IProtocolOperation> operations)
        {
            foreach (var operation in operations)
            {
                var protocolOperation = operation as ProtocolOperationBase;
                if (!protocolOperation.IsValid)
                {
                    invalidOperations.Add(protocolOperation);

                    if (protocolOperation.IsContainer)
                    {
                        GetInvalidOperations(invalidOperations, protocolOperation.Operations);
                    }
                }
            }
        }

        public virtual string[] ValidatedProperties => Validator.ValidatedProperties;

        /// <summary>
        /// When the Validator reports its own error, that text is returned as is. Only when the
        /// Validator passes can the operation-count message appear.
        /// </summary>
        public virtual string Error
        {
            get
            {
                //Generate an error informing the user that the protocol has invalid operations
                if (Validator.IsValid)
                {
                    List<ProtocolOperationBase> invalidOperations = new List<ProtocolOperationBase>();
                    GetInvalidOperations(invalidOperations, Operations);
                    if (invalidOperations.Count > 0)
                    {
                        string errMsg = string.Format("The protocol contains {0} invalid operations", invalidOperations.Count);
                        // With one invalid operation the text becomes "The protocol contains 1
                        // invalid operation".
                        if (invalidOperations.Count == 1)
                        {
                            errMsg = errMsg.Replace("operations", "operation");
                        }
                        return errMsg;         
                    }
                }

                return Validator.Error;
            }
        }

        /// <summary>
        /// Per-property errors come only from the Validator; invalid operations are not reflected
        /// here.
        /// </summary>
        public string this[string columnName]
        {
            get
            {
                return Validator[columnName];
            }
        }

        /// <summary>
        /// Both of these names are excluded from the re-check in OnPropertyChanged, which keeps
        /// this call from recursing.
        /// </summary>
        public virtual void InvalidateStatus()
        {
            OnPropertyChanged(nameof(IsValid));
            OnPropertyChanged(nameof(Error));
        }

        public virtual void OnInputValueError(ValidationErrorType errorType,
            string propertyName,
            string propertyLabel,
            object value,
            object minValue,
            object maxValue,
            object parameter)
        {
            Validator.OnInputValueError(errorType, propertyName, propertyLabel, value, minValue, maxValue, parameter);
        }

        public virtual bool Validate(string propertyName, string propertyLabel, object value)
        {
            return Validator.Validate(propertyName, propertyLabel, value);
        }
        #endregion
        #endregion

        #region operations handling
        /// <summary>
        /// IsModified is set before IsLoading is forced on, so a change made outside loading still
        /// marks the model dirty. The caller's loading state is captured in isLoading and decides
        /// whether RootStep is mirrored, while IsLoading stays true for the rest of the handler.
        /// </summary>
        private void OperationCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            IsModified = true;

            var isLoading = IsLoading;
            IsLoading = true;
            // If there is no RootStep, or its Steps is not an IList<Step>, nothing is mirrored.
            var rootList = RootStep?.Steps as IList<Step>;

            // A Reset, such as from Clear, carries no OldItems. Operations removed this way keep
            // their Protocol reference, and RootStep is not touched.
            if (e.Action == NotifyCollectionChangedAction.Reset)
            {
                foreach (var i in Operations)
                {
                    var baseOperation = i as ProtocolOperationBase;
                    if (baseOperation != null)
                        baseOperation.Protocol = this;
                }
            }

            if (e.NewItems != null)
            {
                // Inserting at the collection's starting index keeps RootStep.Steps in the same
                // order as Operations.
                int insertIndex = e.NewStartingIndex;
                foreach (var item in e.NewItems)
                {
                    var op = item as ProtocolOperationBase;
                    if (op != null)
                    {
                        op.Protocol = this;
                        if (isLoading == false && rootList != null)
                            rootList.Insert(insertIndex, op.GetStep(false));  // Get a step here so that we do not alter RootStep
                    }
                }
            }
            if (e.OldItems != null)
            {
                foreach (var item in e.OldItems)
                {
                    var op = item as ProtocolOperationBase;
                    if (op != null)
                    {
                        op.Protocol = null;
                        if (isLoading == false && rootList != null)
                            rootList.Remove(op.GetStep(false)); // Get a step here so that we do not alter RootStep
                    }
                }
            }
            // IsLoading goes back to the captured value, then the validity bindings are refreshed.
            // The duration is re-estimated only while editing and outside loading.
            IsLoading = isLoading;
            InvalidateStatus();
            if (IsEditing && IsLoading == false)
                UpdateEstimatedDuration();
        }
        #endregion
    }

    /// <summary>
    /// T must have a parameterless constructor, because new protocols are created with new T().
    /// </summary>
    public class StyledProtocolViewModel<T> : ProtocolViewModel where T: StyledProtocol, new()
    {
        public StyledProtocolViewModel() : base()
        { }
        
        public StyledProtocolViewModel(IProtocol protocol) : base(protocol)
        { }

        public StyledProtocolViewModel(IStoredItem storedProtocol) : base(storedProtocol)
        { }

        public StyledProtocolViewModel(IStoredID storedProtocolID) : base(storedProtocolID)
        { }

        public override IProtocol CreateNewProtocol()
        {
            var protocol = new T();
            // Each new protocol gets a freshly created sequence element as its source element
            // before it is named.
            protocol.SourceElement = ProtocolElementFactory.Sequence.Create() as ProtocolElement;
            protocol.Name = "New Protocol";
            return protocol;
        }

        /// <summary>
        /// A model built from a stored item has no live protocol until this point. Deserializing it
        /// as T and reloading the base properties moves loading onto the Protocol branch, while the
        /// owner and date from the item are kept. A model built only from a stored ID keeps a null
        /// Protocol.
        /// </summary>
        public override void LoadOperations()
        {
            if (Protocol == null && StoredProtocol != null)
            {
                Protocol = StoredProtocol.As<T>();
                LoadBaseProperties();
            }

            base.LoadOperations();
        }

        /// <summary>
        /// This property can only be set, and the value goes through the Protocol setter, so
        /// OnProtocolChanged still runs.
        /// </summary>
        protected T StyledProtocol
        {
            set { Protocol = value; }
        }
    }
}
