/*
 * Shows service protocols sorted by name and dispatches a chosen protocol by its Name. "TestCode"
 * opens the script editor, either in a dialog or through virtual navigation. "UpdateNVSParameter"
 * asks for a product property and a new value, writes them into the protocol's required parameters
 * and navigates to the protocol. Any other protocol first prompts for parameters that require user
 * input. Every path needs a Protocol parameter, an idle instrument and a session. The non-editor
 * paths flag the protocol as a custom script protocol before navigating to it virtually.
 */
using Valvabex.UI.ViewModels.Dialogs;
using Valvabex.Protocols;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Windows.Input;
using Valvabex.Generics;
using Valvabex.UI.ViewModels.Common.Properties;

namespace Valvabex.UI.ViewModels.Common
{
    public class ServiceProtocolsViewModel : PackageImportViewModelBase
    {
        private RelayCommand _runServiceScriptCommand;
        /// <summary>
        /// Built on first read with a single ascending sort by Name. Callers may add or replace
        /// entries in the returned collection.
        /// </summary>
        private ObservableCollection<SortDescription> _sortOrder = null;
        private Protocol _selectedProtocol;

        public ServiceProtocolsViewModel(IViewModelsNavigation navigationController, IDialogService dialogService, InstrumentViewModel.InstrumentViewModel instrument) :
            base(navigationController, dialogService, instrument)
        {
            Title = "Service";
        }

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

        public Protocol SelectedProtocol
        {
            get => _selectedProtocol;

            set
            {
                if (_selectedProtocol != value)
                {
                    _selectedProtocol = value;
                    OnPropertyChanged("SelectedProtocol");
                }
            }
        }

        /// <summary>
        /// Decides whether the "TestCode" protocol opens the editor in a dialog (true) or by
        /// navigation (false).
        /// </summary>
        public bool OpenCodeEditorInDialog { get; set; }

        public virtual void OpenScriptEditor(Protocol protocol, bool openInDialog)
        {
            var viewModel = new ScriptEditorViewModel(NavigationController, DialogService, Instrument);
            if (openInDialog)
            {
                // Only the dialog form gets a cancel button.
                viewModel.ShowCancelButton = true;
                DialogService.DisplayDialogBox(DialogStatus.None, Properties.Resources.RunningTestTitle, viewModel, true,
                            this);
                // Runs once the dialog call returns, whatever its result. The navigation path
                // below does not reload.
                ReloadProduct();
            }
            else
            {
                NavigationController.NavigateTo(new NavigationParameterBase<object>(viewModel, NavigationType.Virtual));                
            }
        }

        public virtual void UpdateNVSParameterScript(Protocol protocol)
        {
            var viewModel = new NVSParametersViewModel(NavigationController, DialogService, Instrument.Product.Properties);
            // A false dialog result ends here with the protocol unchanged. A null value below does
            // the same.
            if (!DialogService.DisplayDialogBox(DialogStatus.None, Resources.UpdateNVSParameterTitle, viewModel, false, this))
                return;

            string name = viewModel.SelectedParameterName;
            object value = viewModel.NewValueAsObject;
            if (value == null)
                return;

            // The chosen name and value are written into the protocol's required parameters under
            // fixed keys, and the protocol is then run.
            protocol.MetaData.Execution.RequiredParameters.Modify("varPropertyName", name);
            protocol.MetaData.Execution.RequiredParameters.Modify("varPropertyValue", value);
            protocol.Attributes |= ProtocolAttributes.CustomScriptProtocol; // has embedded data
            NavigationController.NavigateTo(new NavigationParameterBase<object>(protocol, NavigationType.Virtual));

        }

        public bool PromptForInput(IEnumerable<IParameter> parameters)
        {
            var uiParams = new InputDialogViewModel(NavigationController, DialogService, parameters, false);

            // Returns the dialog's result. A false value makes ExecuteRunServiceScript stop before
            // running anything.
            return DialogService.DisplayDialogBox(DialogStatus.None, Resources.EnterValueTitle, uiParams, false, this);
        }

        #region RunServiceScriptCommand

        public ICommand RunServiceScriptCommand
        {
            get
            {
                return RunServiceScriptCommandHelper();
            }
        }

        private RelayCommand RunServiceScriptCommandHelper()
        {
            if (_runServiceScriptCommand == null)
                _runServiceScriptCommand = new RelayCommand(p => ExecuteRunServiceScript(p),
                                                    p => CanExecuteRunServiceScript(p));

            return _runServiceScriptCommand;
        }


        public virtual bool CanExecuteRunServiceScript(Object parameter)
        {
            // Running is disabled while the instrument is busy, which includes a script running in
            // the editor.
            return !Instrument.IsBusy;
        }

        public virtual void ExecuteRunServiceScript(Object parameter)
        {
            // A null parameter, or one that is not a Protocol, does nothing.
            var protocol = parameter as Protocol;
            if (protocol == null)
                return;

            // make sure there's a session - create one if needed
            if (!CreateSessionIfNeeded())
            {
                return;
            }

            // The match is exact and case-sensitive. For example, "testcode" falls through to the
            // default path.
            switch (protocol.Name)
            {
                case "TestCode":
                    OpenScriptEditor(protocol, OpenCodeEditorInDialog);
                    break;

                case "UpdateNVSParameter":
                    UpdateNVSParameterScript(protocol);
                    break;

                default:
                    {
                        // Attributes are compared for equality, not tested as a flag. A parameter
                        // with RequiresUserInput plus another attribute is therefore not prompted
                        // for.
                        var parms = protocol.MetaData.Execution.RequiredParameters.Select(p => p.Value).
                                        Where(p => p.Attributes == ParameterAttributes.RequiresUserInput);
                        // The input dialog appears only when at least one parameter qualifies.
                        // Otherwise the protocol runs with its current values.
                        if(parms.Count() > 0)
                        {
                            if (!PromptForInput(parms))
                                return;
                        }
                        protocol.Attributes |= ProtocolAttributes.CustomScriptProtocol; // setup parameters include a script
                        NavigationController.NavigateTo(new NavigationParameterBase<object>(protocol, NavigationType.Virtual));
                    }
                    break;
            }
            

        }
        #endregion // RunServiceScriptCommand
    }
}
