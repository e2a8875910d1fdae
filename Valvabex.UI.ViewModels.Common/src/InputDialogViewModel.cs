/*
 * Presents a set of parameters for editing in a navigation dialog. Each one is wrapped in a
 * ParameterEditViewModel that shares the dialog's DialogService for error messages. The dialog's
 * action is allowed either by the constructor flag or by every wrapped parameter having a
 * non-empty Value.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Valvabex.Generics;
using Valvabex.UI.ViewModels.Common.Properties;
using System.Collections.ObjectModel;
using Valvabex.UI.InstrumentViewModel;
using Valvabex.UI.ViewModels.Dialogs;

namespace Valvabex.UI.ViewModels.Common
{
    public class InputDialogViewModel : NavigationDialogViewModelBase
    {
        public InputDialogViewModel(IViewModelsNavigation navigationController, IDialogService dialogService, IEnumerable<IParameter> parameters, bool actionButtonEnabled = false)
            : base(navigationController, dialogService)
        {
            ActionButtonEnabled = actionButtonEnabled;
            ActionCommandContent = "OK";

            Parameters = new ObservableCollection<ParameterEditViewModel>();
            foreach (var parameter in parameters)
            {
                Parameters.Add(new ParameterEditViewModel(parameter, DialogService));
            }
        }

        public override bool CanExecuteAction(object parameter)
        {
            // With ActionButtonEnabled false, the action is allowed only when every Value is
            // non-null and non-empty. All returns true for an empty collection, so a dialog built
            // with no parameters can always execute.
            return ActionButtonEnabled ? true : Parameters.All(viewModel => !String.IsNullOrEmpty(viewModel.Value));
        }

        public bool ActionButtonEnabled
        {
            get;
            private set;
        }

        public ObservableCollection<ParameterEditViewModel> Parameters
        {
            get;
            private set;
        }
    }
}
