using Valvabex.ClientCore;
using Valvabex.Generics;
using Valvabex.Protocols;
using Valvabex.Results;
using Valvabex.Security;
using Valvabex.UI.Common;
using Valvabex.UI.InstrumentViewModel;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Input;

namespace Valvabex.UI.ViewModels
{
    /// <summary>
    /// View model for <see cref="ProtocolEditor"/>.
    /// </summary>
    public class ProtocolEditorViewModel : ViewModelBase
    {
        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="protocolEditorManager">The manager used to save and run protocols.</param>
        public ProtocolEditorViewModel(IProtocolEditorManager protocolEditorManager)
        {
            this.ProtocolEditorManager = protocolEditorManager;
        }

        ObservableCollection<IProtocolOperation> _operations;
        ObservableCollection<IProtocolOperation> _availableOperations;
        IProtocolOperation _selectedOperation;
        ProtocolViewModel _protocol;
        RelayCommand _saveCommand;
        RelayCommand _saveAsCommand;
        RelayCommand _runCommand;
        bool _isReadOnly;
        bool _runOnly;

        /// <summary>
        /// The protocol.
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
                    // The old protocol is passed on so its editing flag can be cleared before
                    // listeners see the new value.
                    OnProtocolChanged(old);
                    OnPropertyChanged("Protocol");

                }
            }
        }

        /// <summary>
        /// The list of operations belonging to <see cref="Protocol"/>.
        /// </summary>
        public ObservableCollection<IProtocolOperation> Operations
        {
            get
            {
                if (_operations == null)
                {
                    _operations = new ObservableCollection<IProtocolOperation>();
                }
                return _operations;
            }
            set
            {
                if (_operations != value)
                {
                    _operations = value;
                    OnPropertyChanged("Operations");
                }
            }
        }


        /// <summary>
        /// The list of operations Availables.
        /// </summary>
        public ObservableCollection<IProtocolOperation> AvailableOperations
        {
            get
            {
                if (_availableOperations == null)
                {
                    _availableOperations = new ObservableCollection<IProtocolOperation>();
                }
                return _availableOperations;
            }
            set
            {
                if (_availableOperations != value)
                {
                    _availableOperations = value;
                    OnPropertyChanged("AvailableOperations");
                }
            }
        }

     


        /// <summary>
        /// The selected operation in the <see cref="Operations"/> list.
        /// </summary>
        public IProtocolOperation SelectedOperation
        {
            get { return _selectedOperation; }
            set
            {
                if (_selectedOperation != value)
                {
                    _selectedOperation = value;
                    OnPropertyChanged("SelectedOperation");
                }
            }
        }


        /// <summary>
        /// Indicates if the editor is in read-only mode.
        /// </summary>
        public bool IsReadOnly
        {
            get { return _isReadOnly; }
            set
            {
                if (_isReadOnly != value)
                {
                    _isReadOnly = value;
                    OnPropertyChanged("IsReadOnly");
                    OnPropertyChanged("IsEditingEnabled");
                }
            }
        }

        /// <summary>
        /// Indicates if the editor will allow executing the protocol only.
        /// </summary>
        /// <remarks>
        /// Setting IsRunOnly to true, sets <see cref="IsReadOnly"/> to true as well and
        /// neither Save nor SaveAs is allowed.<br/>
        /// Changing IsRunOnly notifies the IsEditingEnabled property.
        /// </remarks>
        public bool IsRunOnly
        {
            get { return _runOnly; }
            set
            {
                if (_runOnly != value)
                {
                    _runOnly = value;
                    OnPropertyChanged("IsRunOnly");
                    // IsEditingEnabled and IsSaveAsEnabled have no field of their own, so they are
                    // notified here; the IsReadOnly setter below raises IsEditingEnabled again once
                    // read-only is set.
                    OnPropertyChanged("IsEditingEnabled");
                    OnPropertyChanged("IsSaveAsEnabled");
                    // Entering run-only also forces read-only, but leaving run-only does not clear
                    // read-only, so the editor stays read-only until IsReadOnly is reset
                    // separately.
                    this.IsReadOnly = true;
                }
            }
        }

        /// <summary>
        /// Indicates weather editing is allowed (read-only is not set)
        /// </summary>
        /// <remarks>
        /// This flag overrides user rights.
        /// </remarks>
        public bool IsEditingEnabled
        {
            get
            {
                // Only IsReadOnly counts here; user rights are checked separately through
                // Protocol.IsEditable in CanExecuteSave.
                return !IsReadOnly;
            }
        }

        /// <summary>
        /// Indicates weather SaveAs is allowed (read-only is not set)
        /// </summary>
        /// <remarks>
        /// This flag overrides user rights.
        /// </remarks>
        public bool IsSaveAsEnabled
        {
            get
            {
                // Depends only on IsRunOnly, so Save As stays available in plain read-only mode.
                return !IsRunOnly;
            }
        }

        /// <summary>
        /// The protocol editor manager
        /// </summary>
        IProtocolEditorManager ProtocolEditorManager
        {
            get;
            set;
        }


        /// <summary>
        /// Called when protocol changes. Performs update on the previously selected protocol. 
        /// </summary>
        /// <param name="oldProtocol">The previous protocol.</param>
        protected virtual void OnProtocolChanged(ProtocolViewModel oldProtocol)
        {
            // Only one protocol at a time is marked as being edited, so the previous one is
            // released first.
            if (oldProtocol != null)
            {
                oldProtocol.IsEditing = false;
            }
            if (Protocol != null)
            {
                // Estimations are refreshed before IsEditing is set, because operations recompute
                // durations on core property changes only while the protocol is editing.
                Protocol.UpdateOperationsEstimation();
                Protocol.UpdateEstimatedDuration();
                Protocol.IsEditing = true;
            }
        }

        #region Save command

        /// <summary>
        /// Command: Save.
        /// </summary>
        public ICommand SaveCommand
        {
            get
            {
                if (_saveCommand == null)
                {
                    _saveCommand = new RelayCommand(
                        (p) => ExecuteSave(p),
                        (p) => CanExecuteSave(p));
                }
                return _saveCommand;
            }
        }

        /// <summary>
        /// Verifies the conditions required to run <see cref="ExecuteSave(object)"/>.
        /// </summary>
        /// <param name="parameter">Not in use.</param>
        /// <returns><b>True</b> when all the conditions are satisfied, otherwise <b>false</b>.</returns>
        /// <remarks>
        /// Read-only state is used to disable Save based on executing conditions.<br/>
        /// Rights flag <see cref="IsEditable"/> is used to enable Save based on user rights.
        /// </remarks>
        public virtual bool CanExecuteSave(object parameter)
        {
            // Save needs the protocol's own rights flag and the editor not being read-only; both
            // must hold.
            bool permitted = this.Protocol != null && this.Protocol.IsEditable && this.IsEditingEnabled;

            // Save also requires a non-blank name, at least one operation and unsaved changes, so
            // an unchanged or empty protocol cannot be saved.
            if (this.Protocol != null && !string.IsNullOrWhiteSpace(this.Protocol.Name) && this.ProtocolEditorManager != null && permitted && this.Protocol.Operations.Count > 0 && this.Protocol.IsModified)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Saves <see cref="Protocol"/> using <see cref="ProtocolEditorManager"/>.
        /// </summary>
        /// <param name="parameter">Not in use.</param>
        public virtual void ExecuteSave(object parameter)
        {
            this.ProtocolEditorManager.Save(this.Protocol);
        }

        #endregion

        #region Save as command

        /// <summary>
        /// Command: SaveAs.
        /// </summary>
        public ICommand SaveAsCommand
        {
            get
            {
                if (_saveAsCommand == null)
                {
                    _saveAsCommand = new RelayCommand(
                        (p) => ExecuteSaveAs(p),
                        (p) => CanExecuteSaveAs(p));
                }
                return _saveAsCommand;
            }
        }

        /// <summary>
        /// Verifies the conditions required to run <see cref="ExecuteSaveAs(object)"/>.
        /// </summary>
        /// <param name="parameter">Not in use.</param>
        /// <returns><b>True</b> when all the conditions are satisfied, otherwise <b>false</b>.</returns>
        /// <remarks>
        /// RunOnly flag set to true disables the command.<br/>
        /// Read-only state is not utilized to based on executing conditions.<br/>
        /// Rights flag <see cref="IsEditable"/> is not used.<br/>
        /// </remarks>
        public virtual bool CanExecuteSaveAs(object parameter)
        {
            // Unlike Save, this ignores read-only state, user rights, the name and the modified
            // flag; only run-only mode blocks it.
            if (IsSaveAsEnabled && Protocol != null && this.ProtocolEditorManager != null && this.Protocol.Operations.Count > 0)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Saves <see cref="Protocol"/> under a new name using <see cref="ProtocolEditorManager"/>.
        /// </summary>
        /// <param name="parameter">Not in use.</param>
        public virtual void ExecuteSaveAs(object parameter)
        {
            ProtocolEditorManager.SaveAs(Protocol);
        }

        #endregion

        #region Run command

        /// <summary>
        /// Command: Run.
        /// </summary>
        public ICommand RunCommand
        {
            get
            {
                if (_runCommand == null)
                {
                    _runCommand = new RelayCommand(
                        (p) => ExecuteRun(p),
                        (p) => CanExecuteRun(p));
                }
                return _runCommand;
            }
        }

        /// <summary>
        /// Verifies the conditions required to run <see cref="ExecuteRun"/>.
        /// </summary>
        /// <param name="parameter">Not in use.</param>
        /// <returns><b>True</b> when all the conditions are satisfied, otherwise <b>false</b>.</returns>
        public virtual bool CanExecuteRun(object parameter)
        {
            // Run is allowed even with unsaved changes or in read-only mode; it only needs a
            // protocol with at least one operation.
            if (Protocol != null && this.ProtocolEditorManager != null && this.Protocol.Operations.Count > 0)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Runs <see cref="Protocol"/> using <see cref="ProtocolEditorManager"/>.
        /// </summary>
        /// <param name="parameter">Not in use.</param>
        public virtual void ExecuteRun(object parameter)
        {
            ProtocolEditorManager.Run(Protocol);
        }

        #endregion

    }
}
