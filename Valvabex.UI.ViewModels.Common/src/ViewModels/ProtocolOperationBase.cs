using Valvabex.ClientCore;
using Valvabex.Security;
using Valvabex.UI.Common;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Threading;

namespace Valvabex.UI.ViewModels
{
    /// <summary>
    /// A base view model to be used with protocol operation steps.
    /// </summary>
    public abstract class ProtocolOperationBase : ItemViewModel, IProtocolOperation, IDataValidation, IDataErrorInfo, IEditorValidationService, IExecutionInfo
    {
        #region Private members

        bool _isValid;
        ProtocolViewModel _protocol;
        ProtocolOperationBase _parentOperation;
        ObservableCollection<IProtocolOperation> _items;
        Guid _operationId;
        RelayCommand _editNameCommand;
        string _name;
        Validator _validator;
        RelayCommand _openErrorMessageCommand;
        TimeSpan _estimatedDuration;
        bool _isExecuting;
        int _progress;
        TimeSpan _timeRemaining;
        DispatcherTimer _progressTimer;
        bool _isPaused;

        #endregion

        #region Core operation properties

        /// <summary>
        /// Performs validation on the change.
        /// </summary>
        /// <param name="propertyName">The name of the changed property.</param>
        protected override void OnPropertyChanged(string propertyName)
        {
            base.OnPropertyChanged(propertyName);
            // ParametersInfo is excluded because UpdateParameterInfo raises that change itself,
            // which would otherwise loop back here.
            if (propertyName != "ParametersInfo")
            {
                this.UpdateParameterInfo();
                // Only core properties mark the protocol modified; IsValid, Error, ParametersInfo
                // and EstimatedDuration are bookkeeping and must not flag unsaved changes.
                bool coreChange = IsCoreProperty(propertyName);
                if (Protocol != null && coreChange)
                {
                    this.Protocol.IsModified = true;
                    this.InvalidateStatus();
                    // Durations are recomputed only for operations inside the protocol currently
                    // being edited, so detached or loading operations skip the work.
                    if (this.Protocol.IsEditing && this.Protocol.Contains(this))
                    {
                        this.UpdateEstimatedDuration();
                    }
                }
            }
        }

        #endregion

        #region Public properties


        /// <summary>
        /// Operation parent Protocol.
        /// </summary>
        public ProtocolViewModel Protocol
        {
            get { return _protocol; }
            set
            {
                if (_protocol != value)
                {
                    var old = _protocol;
                    _protocol = value;
                    // Runs before the change notification so child operations already carry the
                    // new protocol when listeners react.
                    OnProtocolChanged(old);
                    OnPropertyChanged("Protocol");
                }
            }
        }

        /// <summary>
        /// Container that owns this instance. Null if the operation is top level.
        /// </summary>
        public ProtocolOperationBase ParentOperation
        {
            get { return _parentOperation; }
            set
            {
                if (_parentOperation != value)
                {
                    var oldparent = _parentOperation;
                    _parentOperation = value;
                    // Called before notification so derived classes can move their step between
                    // parent containers first.
                    OnParentOperationChanged(oldparent);
                    OnPropertyChanged("ParentOperation");
                }
            }
        }

        /// <summary>
        /// Unique identifier.
        /// </summary>
        public Guid OperationId
        {
            get { return _operationId; }
            set
            {
                if (_operationId != value)
                {
                    _operationId = value;
                    OnPropertyChanged("OperationId");
                }
            }
        }

        /// <summary>
        /// Returns the type of this instance.
        /// </summary>
        public Type Type
        {
            get { return GetType(); }
        }

        #endregion

        #region Edit name command

        /// <summary>
        /// Command: EditName
        /// </summary>
        public ICommand EditNameCommand
        {
            get
            {
                if (_editNameCommand == null)
                {
                    _editNameCommand = new RelayCommand(
                        (p) => ExecuteEditName(p),
                        (p) => CanExecuteEditName(p)
                        );
                }
                return _editNameCommand;
            }
        }

        /// <summary>
        /// Evaluates conditions for <see cref="ExecuteEditName(object)"/> will run successfully.
        /// </summary>
        public virtual bool CanExecuteEditName(object parameter)
        {
            return true;
        }

        /// <summary>
        /// Shows the keyboard dialog that allows the user to edit operation name.
        /// </summary>
        public virtual void ExecuteEditName(object parameter)
        {
            Valvabex.UI.Controls.KbdTextBox box = parameter as Valvabex.UI.Controls.KbdTextBox;
            Valvabex.UI.Controls.KbdDialogService kbd = new Valvabex.UI.Controls.KbdDialogService();
            kbd.Show(
                        box.Text,
                        box.PropertyName,
                        Window.GetWindow(box),
                        (KbdResult) =>
                        {
                            if (KbdResult.Result == true)
                            {
                                if (!string.IsNullOrWhiteSpace(kbd.Text))
                                {
                                    BindingExpression bindingExpression = box.GetBindingExpression(Valvabex.UI.Controls.KbdTextBox.TextProperty);
                                    box.Text = kbd.Text;
                                    bindingExpression = box.GetBindingExpression(Valvabex.UI.Controls.KbdTextBox.TextProperty);
                                }
                            }
                        }
                        );
        }
        #endregion

        #region Common properties

        /// <summary>
        /// Short name of the operation to be displayed in UI.
        /// </summary>
        public string Name
        {
            get { return _name; }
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
        /// Short name of the operation, used as a placeholder in case Name is empty.
        /// </summary>
        public string ShortName { get; protected set; }

        /// <summary>
        /// Operation parameters in string form.
        /// </summary>
        public string ParametersInfo
        {
            get;
            protected set;
        }

        /// <summary>
        /// Indicates weather operation contains items.
        /// </summary>
        public bool IsContainer
        {
            get;
            protected set;
        }

        /// <summary>
        /// Collection of operations for a container-like implementation.
        /// </summary>
        public ObservableCollection<IProtocolOperation> Operations
        {
            get
            {
                // Non-container operations never allocate a collection and return null, so callers
                // must check IsContainer before enumerating.
                if (_items == null && IsContainer)
                {
                    _items = new ObservableCollection<IProtocolOperation>();
                    // Subscribed once when created, so items added later get their parent and
                    // protocol set automatically.
                    _items.CollectionChanged += OperationCollectionChanged;
                }
                return _items;
            }
        }

        /// <summary>
        /// Indicates whether the given operation can be added to this operation; only containers accept operations.
        /// </summary>
        public virtual bool CanAccept(IProtocolOperation operation)
        {
            return IsContainer;
        }
        #endregion

        #region Validation: IDataValidation, IDataErrorInfo

        /// <summary>
        /// Uses IDataErrorInfo implementation to evaluate validity of the entire operation.
        /// </summary>
        public bool IsValid
        {
            get
            {
                bool valid = GetValidationStatus();
                // The getter raises OnValidationStatusChanged only when the computed value flips,
                // so reading IsValid can notify parents and the protocol as a side effect.
                if (_isValid != valid)
                {
                    _isValid = valid;
                    OnValidationStatusChanged();
                }
                return valid;
            }
        }

        /// <summary>
        /// The list of the properties to be validated. 
        /// </summary>
        /// <remarks>Override to implement other properties as needed.</remarks>
        public virtual string[] ValidatedProperties
        {
            get
            {
                return Validator.ValidatedProperties;
            }
        }

        /// <summary>
        /// Collects error info for <see cref="IsValid"/> flag.
        /// </summary>
        public virtual string Error
        {
            get
            {
                string result = Validator.Error;
                string containerError = string.Empty;
                if (Protocol != null && IsContainer)
                {
                    var list = new List<ProtocolOperationBase>();
                    // Counts invalid operations among this container's children; with one,
                    // "operations" becomes "operation", e.g. "Wash contains 1 invalid operation".
                    Protocol.GetInvalidOperations(list, Operations);
                    if (list.Count > 0)
                    {
                        containerError = string.Format("{1} contains {0} invalid operations", list.Count, Name);
                        if (list.Count == 1)
                        {
                            containerError = containerError.Replace("operations", "operation");
                        }
                    }

                }
                return Tools.Concatenate(result, containerError, Environment.NewLine);
            }
        }

        /// <summary>
        /// Used by binding to validate each property.
        /// </summary>
        /// <param name="columnName">The name of the property to validate.</param>
        public virtual string this[string columnName]
        {
            get
            {
                return Validator[columnName];
            }
        }

        /// <summary>
        /// Generates notification messages of <see cref="IsValid"/> and <see cref="Error"/> properties changes respectively.
        /// </summary>
        public virtual void InvalidateStatus()
        {
            OnPropertyChanged("IsValid");
            OnPropertyChanged("Error");
        }

        /// <summary>
        /// Evaluates <see cref="IsValid"/> status.
        /// </summary>
        protected virtual bool GetValidationStatus()
        {
            bool result = true;
            /// Validate root parameters        
            foreach (string property in ValidatedProperties)
            {
                if (!string.IsNullOrEmpty(this[property]))
                {
                    result = false;
                }
            }
            /// If container, call <see cref="IsValid"/> on each child operation.
            if (IsContainer)
            {
                foreach (IProtocolOperation item in Operations)
                {
                    // Reading each child's IsValid also refreshes its cached status, so every
                    // child is checked even after an invalid one is found.
                    if (!(item as ProtocolOperationBase).IsValid)
                    {
                        result = false;
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// Triggers validation recheck on parents and children when validation status changes.
        /// </summary>
        protected virtual void OnValidationStatusChanged()
        {
            if (ParentOperation != null)
            {
                // Parent status is rebuilt upward one level at a time; each parent's own IsValid
                // read continues the chain only if its result changes.
                ParentOperation.InvalidateStatus();
            }
            if (Protocol != null)
            {
                Protocol.InvalidateStatus();
            }
        }

        /// <summary>
        /// Intercepts input value error events and displayes relevant error dialog.
        /// </summary>
        /// <param name="errorType">Parsing or Validation.</param>
        /// <param name="propertyName">The name of the object property where the error occured. 
        /// Used to find an apropriate error message to be displayed.</param>
        /// <param name="propertyLabel">The user-readable label associated with the property where the error occured.
        /// Used to customize the error message.</param>
        /// <param name="value">The value the user entered.</param>
        /// <param name="minValue">The lowest acceptable value.</param>
        /// <param name="maxValue">The highest acceptable value.</param>
        /// <param name="parameter">Optional helper parameter.</param>
        public virtual void OnInputValueError(ValidationErrorType errorType, string propertyName, string propertyLabel, object value, object minValue, object maxValue, object parameter)
        {
            Validator.OnInputValueError(errorType, propertyName, propertyLabel, value, minValue, maxValue, parameter);
        }

        /// <summary>
        /// Validates the given property using predefined definition.
        /// </summary>
        public virtual bool Validate(string propertyName, string propertyLabel, object value)
        {
            return Validator.Validate(propertyName, propertyLabel, value);
        }


        #endregion

        #region Computed properties

        /// <summary>
        /// Estimated duration of an operation.
        /// </summary>
        public TimeSpan EstimatedDuration
        {
            get { return _estimatedDuration; }
            set
            {
                if (_estimatedDuration != value)
                {
                    var old = _estimatedDuration;
                    _estimatedDuration = value;
                    OnEstimatedDurationChanged(old);
                    OnPropertyChanged("EstimatedDuration");
                }
            }
        }

        /// <summary>
        /// Updates <see cref="EstimatedDuration"/> using optional parameters.
        /// </summary>
        /// <param name="parameters">Optional estimation parameters.</param>
        public abstract void UpdateEstimatedDuration(object parameters=null);

        /// <summary>
        /// When <b>true</b> indicates the operation is being executed.
        /// </summary>
        public bool ExecutionInProgress
        {
            get
            {
                if (IsExecuting)
                {
                    return true;
                }
                if (IsContainer)
                {
                    foreach (IProtocolOperation operation in Operations)
                    {
                        if ((operation as ProtocolOperationBase).ExecutionInProgress)
                        {
                            return true;
                        }
                    }
                }
                // When nothing in this subtree is executing, any leftover timer is stopped, which
                // also sets Progress to 100.
                StopTimer();
                return false;
            }
        }
        public bool IsExecuting
        {
            get
            {
                return _isExecuting;
            }
            set
            {
                if (_isExecuting != value)
                {
                    _isExecuting = value;
                    OnIsExecutingChanged();
                    OnPropertyChanged("IsExecuting");
                }
            }
        }

        protected virtual void OnIsExecutingChanged()
        {
            if (IsExecuting)
            {
                StartProgressEvaluation();
            }
            else
            {
                // An ancestor still running a child keeps its timer; only a fully idle subtree
                // stops it.
                if (!ExecutionInProgress)
                {
                    StopTimer();
                }
                // Walks up the parents so each one re-reports ExecutionInProgress once its last
                // running child has finished.
                CleanupProgressTree();
                OnPropertyChanged("ExecutionInProgress");
            }
        }

        private void CleanupProgressTree()
        {
            if (ParentOperation != null)
            {
                if (!ParentOperation.ExecutionInProgress)
                {
                    ParentOperation.OnPropertyChanged("ExecutionInProgress");
                }
                ParentOperation.CleanupProgressTree();
            }
        }

        public bool IsPaused
        {
            get
            {
                return _isPaused;
            }
            set
            {
                if (_isPaused != value)
                {
                    _isPaused = value;
                    OnIsPausedChanged();
                }
            }
        }
        protected virtual void OnIsPausedChanged()
        {
            if (ParentOperation != null)
            {
                // Pause state is copied upward, so a paused step also shows its containers as
                // paused.
                ParentOperation.IsPaused = IsPaused;
            }
        }


        public int Progress
        {
            get
            {
                return _progress;
            }
            set
            {
                if (_progress != value)
                {
                    _progress = value;
                    OnPropertyChanged("Progress");
                }
            }
        }
        public TimeSpan TimeRemaining
        {
            get
            {
                return _timeRemaining;
            }
            set
            {
                if (_timeRemaining != value)
                {
                    _timeRemaining = value;
                    OnPropertyChanged("TimeRemaining");
                }
            }
        }


        #endregion

        #region Implementation and implementation support

        /// <summary>
        /// A list of additional properties not used in <see cref="ProtocolSequencer"/> managed code.
        /// </summary>
        protected static List<string> AdditionalProperties = new List<string>()
                {"IsValid", "Error", "ParametersInfo", "EstimatedDuration"};

        /// <summary>
        /// Retrieves validation rules from derived instance.
        /// </summary>
        public Validator Validator
        {
            get
            {
                if (_validator == null)
                {
                    _validator = new Validator(this);
                }
                return _validator;
            }
            protected set
            {
                _validator = value;
            }
        }

        void OperationCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            UpdateParameterInfo();
            if (e.Action == NotifyCollectionChangedAction.Reset)
            {
                foreach (IProtocolOperation op in Operations)
                {
                    ProtocolOperationBase po = op as ProtocolOperationBase;
                    if (po != null)
                    {
                        // A Reset carries no NewItems, so every remaining item is reattached here.
                        po.ParentOperation = this;
                        po.Protocol = this.Protocol;
                    }
                }
            }
            if (e.NewItems != null)
            {
                foreach (object op in e.NewItems)
                {
                    ProtocolOperationBase po = op as ProtocolOperationBase;
                    if (po != null)
                    {
                        po.ParentOperation = this;
                        po.Protocol = this.Protocol;
                    }
                }
            }
            if (e.OldItems != null)
            {
                foreach (object op in e.OldItems)
                {
                    ProtocolOperationBase po = op as ProtocolOperationBase;
                    if (po != null)
                    {
                        // Removed items keep their Protocol reference; only the parent link is
                        // cleared.
                        po.ParentOperation = null;
                    }
                }
            }
            if (Protocol != null)
            {
                InvalidateStatus();
                // Recomputes this container's duration after children change, which in turn
                // propagates upward through OnEstimatedDurationChanged.
                UpdateEstimatedDuration();
            }
        }

        #region Parameters info

        /// <summary>
        /// Default implementation. Override to further parametrize.
        /// </summary>
        protected virtual string GetParametersInfo()
        {
            string result = Name;
            if (!IsContainer)
            {
                result = string.Format("...");
            }
            else
            {
                result = string.Format("{0} operations inside", Operations.Count);
            }
            return result;
        }

        #endregion

        protected void UpdateParameterInfo()
        {
            ParametersInfo = GetParametersInfo();
            base.OnPropertyChanged("ParametersInfo");
        }

        /// <summary>
        /// Propagates Protocol to all child operations when Protocol is changed for this instance.
        /// </summary>
        /// <param name="old">The previous protocol for this operation.</param>
        protected virtual void OnProtocolChanged(ProtocolViewModel old)
        {
            if (IsContainer)
            {
                foreach (IProtocolOperation op in Operations)
                {
                    (op as ProtocolOperationBase).Protocol = this.Protocol;
                }
            }
        }


        /// <summary>
        /// Called when <see cref="ParentOperation"/> changes.
        /// </summary>
        /// <param name="old">The previous parent operation.</param>
        protected virtual void OnParentOperationChanged(ProtocolOperationBase old)
        {
        }

        /// <summary>
        /// Propagates estimated duration changes to the parent operation or the protocol.
        /// </summary>
        /// <param name="old">The previous estimated duration</param>
        protected virtual void OnEstimatedDurationChanged(TimeSpan old)
        {
            // Positive when the estimate shrank; only the size of the change matters below.
            TimeSpan deltaSpan = old - EstimatedDuration;
            if (ParentOperation != null)
            {
                // Nested operations always push the change up; only the top level applies the
                // threshold below.
                ParentOperation.UpdateEstimatedDuration();
            }
            else
            {
                // Changes under 0.9 s at the top level are ignored, e.g. 00:01:00 to 00:01:00.5
                // does not recompute the protocol total.
                if (Protocol != null && Math.Abs(deltaSpan.TotalSeconds) > 0.9 && Protocol.IsEditing)
                {
                    Protocol.UpdateEstimatedDuration();
                }
            }
        }

        protected virtual bool IsCoreProperty(string propertyName)
        {
            return (!AdditionalProperties.Contains(propertyName));
        }

        /// <summary>
        /// Returns a <see cref="Step"/> object for the current operation.
        /// </summary>
        /// <param name="updateAll">When <b>true</b> indicates that steps for child operations need to be created.</param>
        public abstract Step GetStep(bool updateAll);

        /// <summary>
        /// Initial load with a Step object.
        /// </summary>
        public virtual void Load(Step step)
        {
        }

        /// <summary>
        /// Incrementally adds depth for current operation level.
        /// </summary>
        public int GetDepth()
        {
            // Top-level operations have depth 0, their direct children 1, and so on.
            return ParentOperation == null ? 0 : ParentOperation.GetDepth() + 1;
        }

        /// <summary>
        /// Evaluates max depth of operations of the given type in the tree below this instance.
        /// </summary>
        /// <typeparam name="T">A type used to evaluate maximum depth for.</typeparam>
        /// <param name="checkContainersOnly">When <b>true</b>, will skip non-container operations.</param>
        public int GetMaxDepth<T>(bool checkContainersOnly = false) where T : ProtocolOperationBase
        {
            // -1 means no operation of type T was found in this subtree.
            int maxDepth = -1;
            if (this is T)
            {
                maxDepth = GetDepth();
            }
            // With checkContainersOnly, a matching non-container does not count, though its
            // children are never reached anyway since it has none.
            if (checkContainersOnly && maxDepth >= 0)
            {
                if (!IsContainer)
                {
                    maxDepth = -1;
                }
            }
            if (IsContainer)
            {
                foreach (IProtocolOperation child in Operations)
                {
                    int depth = (child as ProtocolOperationBase).GetMaxDepth<T>(checkContainersOnly);
                    if (depth > maxDepth)
                    {
                        maxDepth = depth;
                    }
                }
            }
            return maxDepth;
        }

        /// <summary>
        /// Returns total number of children including all sub-levels
        /// </summary>
        public int GetChildrenCount()
        {
            int childrenCount = 0;
            if (IsContainer)
            {
                // Counts all descendants, e.g. a container holding two steps, one of which holds
                // three, returns 5.
                childrenCount += Operations.Count;
                foreach (ProtocolOperationBase child in Operations)
                {
                    childrenCount += child.GetChildrenCount();
                }
            }
            return childrenCount;
        }


        public virtual void RefreshValidationStatus()
        {
        }

        #region Error command

        /// <summary>
        /// Checks conditions for <see cref="ExecuteOpenErrorMessageCommand(object)"/>.
        /// </summary>
        public virtual bool CanExecuteOpenErrorMessageCommand(object propertyName)
        {
            return true;
        }

        /// <summary>
        /// Command: OpenErrorMessageCommand
        /// </summary>
        public ICommand OpenErrorMessageCommand
        {
            get
            {
                if (_openErrorMessageCommand == null)
                {
                    _openErrorMessageCommand = new RelayCommand(
                        (p) => ExecuteOpenErrorMessageCommand(p),
                        (p) => CanExecuteOpenErrorMessageCommand(p));
                }
                return _openErrorMessageCommand;
            }
        }

        /// <summary>
        /// Displays input validation dialog.
        /// </summary>
        /// <remarks>Not implemented.</remarks>
        public virtual void ExecuteOpenErrorMessageCommand(object propertyName)
        {
        }
        #endregion

        #region Visual interaction support

        public virtual void StartProgressEvaluation()
        {
            if (ParentOperation != null)
            {
                // Parents are started first so a container's timer runs alongside its first
                // running child; a container already running is not restarted.
                if (!ParentOperation.IsExecuting && ParentOperation._progressTimer == null)
                {
                    ParentOperation.StartProgressEvaluation();
                }
                // Starting a child resumes its parent, undoing a pause set from below.
                ParentOperation.IsPaused = false;
            }
            // Any previous timer is stopped first, which briefly sets Progress to 100 before it is
            // reset to 0 below.
            StopTimer();
            _progressTimer = new DispatcherTimer();
            _progressTimer.Interval = TimeSpan.FromSeconds(1);
            Progress = 0;
            // Counting down starts from the current estimate; with a zero estimate the first tick
            // stops the timer.
            TimeRemaining = EstimatedDuration;
            _progressTimer.Tick += ProgressTimer_Tick;
            _progressTimer.Start();
            OnPropertyChanged("ExecutionInProgress");
        }

        void ProgressTimer_Tick(object sender, EventArgs e)
        {
            // Stops once one second or less remains rather than ticking to zero.
            if (TimeRemaining <= _progressTimer.Interval)
            {
                StopTimer();
            }
            else
            {
                if (!IsPaused)
                {
                    TimeRemaining -= _progressTimer.Interval;
                    // Percentage of estimated time elapsed, e.g. 90 s estimated with 60 s
                    // remaining gives 33.
                    Progress = (int)(100 * (EstimatedDuration.TotalSeconds - TimeRemaining.TotalSeconds) / EstimatedDuration.TotalSeconds);
                }
            }
        }
        void StopTimer()
        {
            if (_progressTimer != null)
            {
                _progressTimer.Stop();
                Progress = 100;
                // A stopped timer always leaves the operation shown as complete, whether it
                // finished or was cancelled.
                TimeRemaining = TimeSpan.FromMilliseconds(0);
                _progressTimer.Tick -= ProgressTimer_Tick;
                _progressTimer = null;
                // Lets parents whose last running child just stopped refresh their own execution
                // state.
                CleanupProgressTree();
            }
        }

        #endregion

        #endregion
    }
}
