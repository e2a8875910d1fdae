/*
 * Builds an input dialog with one editable row per IParameter. InputViewModel wraps each parameter
 * in a ParameterViewModel and decides when its OK action is enabled. ParameterViewModel shows the
 * parameter's name and converts typed text back into the type of the value the parameter already
 * holds.
 */
using Valvabex.Generics;
using Valvabex.Protocols;
using Valvabex.UI.ViewModels;
using Valvabex.UI.ViewModels.Dialogs;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Valvabex.Instruments.Ares.Properties;
using Valvabex.Instruments.Ares.Services;

namespace Valvabex.Instruments.Ares.ViewModels
{
  public class InputViewModel : AresDialogViewModelBase
  {
    public InputViewModel(IViewModelsNavigation navigationController, IDialogService dialogService, ManagersHelper managers, IEnumerable<IParameter> parameters, bool actionButtonEnabled = false)
      : base(navigationController, dialogService, managers)
    {
      // When actionButtonEnabled is true, OK is enabled whatever the input. By default OK waits
      // until every field holds text.
      ActionButtonEnabled = actionButtonEnabled;
      ActionCommandContent = Resources.OKActionCommandText;
      Parameters = new ObservableCollection<ParameterViewModel>();
      foreach (var parameter in parameters)
      {
        Parameters.Add(new ParameterViewModel(navigationController, dialogService, managers, parameter));
      }
    }

    public override bool CanExecuteAction(object parameter)
    {
      if (ActionButtonEnabled)
      {
        return true;
      }

      // Checks only that text is present, not that it is valid. With no parameters All returns
      // true, so an empty dialog is always enabled.
      return Parameters.All(viewModel => !string.IsNullOrEmpty(viewModel.Value));
    }

    public ObservableCollection<ParameterViewModel> Parameters { get; private set; }

    private bool ActionButtonEnabled { get; set; }
  }

  public class ParameterViewModel : AresViewModelBase
  {
    private readonly IParameter _param;

    /// <summary>
    /// The 50-character limit reaches the view only through the MaxLength property.
    /// </summary>
    private const int MaxLenght = 50;

    public ParameterViewModel(IViewModelsNavigation navigationController,
                                   IDialogService dialogService,
                                   ManagersHelper managers,
                                   IParameter param)
      : base(navigationController, dialogService, managers)
    {
      _param = param;
    }

    public string Name
    {
      get
      {
        // A non-empty DisplayName is shown; otherwise the raw Name is used.
        if (!string.IsNullOrEmpty(_param.DisplayName))
        {
          return _param.DisplayName;
        }

        return _param.Name;
      }
    }

    public int MaxLength
    {
      get { return MaxLenght; }
    }

    public string Value
    {
      get
      {
        return _param.Value.ToString();
      }

      set
      {
        try
        {
          // The target type is taken from the value already held. For example, a parameter holding
          // int 5 given "12" becomes int 12, while "abc" throws and is reported below.
          var newValue = Convert.ChangeType(value, _param.Value.GetType());
          _param.Value = newValue;
        }
        catch (Exception ex)
        {
          // When conversion fails, the parameter keeps its previous value.
          ShowError(Resources.InvalidValueTilte, ex);
        }
      }
    }
  }
}
