/*
 * Gives an admin page four commands, each opening a separate settings dialog: sample entry,
 * sanitization, device setup and instrument name. Each command is created the first time its
 * property is read and then cached. Its CanExecute is a virtual method that returns true. Its
 * Execute builds a fresh child view model from this page's navigation controller, dialog service
 * and managers, then passes it to DialogService.DisplayDialogBox with Idle status, a title, false,
 * and this page as the last argument. No state is kept on this page between dialogs.
 */
using System;
using System.Windows.Input;
using Valvabex.Instruments.Ares.Properties;
using Valvabex.Instruments.Ares.Services;
using Valvabex.UI.ViewModels;
using Valvabex.UI.ViewModels.Dialogs;

namespace Valvabex.Instruments.Ares.ViewModels
{
  public class AdminToolsViewModel : AresViewModelBase
  {
    /// <summary>
    /// The three services pass to the base class unchanged and are reused by every child dialog.
    /// Only the page title is set here, from resources.
    /// </summary>
    public AdminToolsViewModel(IViewModelsNavigation navigationController, IDialogService dialogService, ManagersHelper managers)
      : base(navigationController, dialogService, managers)
    {
      Title = Resources.AdminPageTitle;
    }

    #region Commands
    private RelayCommand _openSampleEntrySettingsCommand;
    /// <summary>
    /// Gets the open sample entry settings command.
    /// </summary>
    /// <returns></returns>
    public ICommand OpenSampleEntrySettingsCommand
    {
      get
      {
        // Creating the command once means every binding read gets the same RelayCommand instance.
        // The lambdas call the virtual methods, so a subclass that overrides Execute or CanExecute
        // changes the behaviour without replacing the command.
        if (_openSampleEntrySettingsCommand == null)
        {
          _openSampleEntrySettingsCommand = new RelayCommand(
                          p => ExecuteOpenSampleEntrySettings(p),
                          p => CanExecuteOpenSampleEntrySettings(p));
        }

        return _openSampleEntrySettingsCommand;
      }
    }

    /// <summary>
    /// Command CanExecute Predicate
    /// </summary>
    /// <param name="parameter">The parameter.</param>
    /// <returns></returns>
    public virtual bool CanExecuteOpenSampleEntrySettings(object parameter)
    {
      // Always enabled; a subclass can override this to gate the command.
      return true;
    }

    /// <summary>
    /// Command Execute Method
    /// </summary>
    /// <param name="parameter">The parameter.</param>
    public virtual void ExecuteOpenSampleEntrySettings(object parameter)
    {
      // A new view model is built on every click, so nothing held by a previous dialog's view
      // model carries over.
      var viewModel = new SampleEntrySettingsViewModel(NavigationController, DialogService, Managers);
      // The dialog title comes from the child view model's own Title. The sanitize and device
      // setup dialogs take their titles from resources instead.
      DialogService.DisplayDialogBox(
                                     DialogStatus.Idle,
                                     viewModel.Title,
                                     viewModel,
                                     false,
                                     this);
    }

    private RelayCommand _openSanitizeSettingsCommand;
    /// <summary>
    /// Gets the open sanitize settings command.
    /// </summary>
    /// <returns></returns>
    public ICommand OpenSanitizeSettingsCommand
    {
      get
      {
        if (_openSanitizeSettingsCommand == null)
        {
          _openSanitizeSettingsCommand = new RelayCommand(
                          p => ExecuteOpenSanitizeSettings(p),
                          p => CanExecuteOpenSanitizeSettings(p));
        }

        return _openSanitizeSettingsCommand;
      }
    }

    /// <summary>
    /// Command CanExecute Predicate
    /// </summary>
    /// <param name="parameter">The parameter.</param>
    /// <returns></returns>
    public virtual bool CanExecuteOpenSanitizeSettings(object parameter)
    {
      return true;
    }

    /// <summary>
    /// Command Execute Method
    /// </summary>
    /// <param name="parameter">The parameter.</param>
    public virtual void ExecuteOpenSanitizeSettings(object parameter)
    {
      var viewModel = new SanitizeSettingsViewModel(NavigationController, DialogService, Managers);
      // The title is taken from the SanitizationSettings resource, not from the child view model.
      DialogService.DisplayDialogBox(
                                     DialogStatus.Idle,
                                     Resources.SanitizationSettings,
                                     viewModel,
                                     false,
                                     this);
    }
    /// <summary>
    /// Command Itself
    /// </summary>
    private RelayCommand _deviceSetupCommand;

    /// <summary>
    /// Gets the DeviceSetupCommand.
    /// </summary>
    /// <returns></returns>
    public ICommand DeviceSetupCommand
    {
      get
      {
        if (_deviceSetupCommand == null)
        {
          _deviceSetupCommand = new RelayCommand(
                      p => ExecuteDeviceSetup(p),
                      p => CanExecuteDeviceSetup(p));
        }

        return _deviceSetupCommand;
      }
    }

    /// <summary>
    /// Command CanExecute Predicate
    /// </summary>
    /// <param name="parameter">The parameter.</param>
    /// <returns></returns>
    public virtual bool CanExecuteDeviceSetup(object parameter)
    {
      return true;
    }

    /// <summary>
    /// Command Execute Method
    /// </summary>
    /// <param name="parameter">The parameter.</param>
    public virtual void ExecuteDeviceSetup(object parameter)
    {
      var viewModel = new SetupViewModel(NavigationController, DialogService, Managers);
      // Device setup is shown under the OptionsTitle resource string, not a title of its own.
      DialogService.DisplayDialogBox(
                                     DialogStatus.Idle,
                                     Resources.OptionsTitle,
                                     viewModel,
                                     false,
                                     this);
    }

    /// <summary>
    /// Gets the open instrument name command.
    /// </summary>
    /// <returns></returns>
    private RelayCommand _openInstrumentNameCommand;
    public ICommand OpenInstrumentNameCommand
    {
      get
      {
        if (_openInstrumentNameCommand == null)
        {
          _openInstrumentNameCommand = new RelayCommand(
                          p => ExecuteOpenInstrumentName(p),
                          p => CanExecuteOpenInstrumentName(p));
        }

        return _openInstrumentNameCommand;
      }
    }

    /// <summary>
    /// Command CanExecute Predicate
    /// </summary>
    /// <param name="parameter">The parameter.</param>
    /// <returns></returns>
    public virtual bool CanExecuteOpenInstrumentName(object parameter)
    {
      return true;
    }

    /// <summary>
    /// Command Execute Method
    /// </summary>
    /// <param name="parameter">The parameter.</param>
    public virtual void ExecuteOpenInstrumentName(object parameter)
    {
      var viewModel = new SystemSettingsViewModel(NavigationController, DialogService, Managers);
      // Fills the dialog with the current instrument name from Managers.SystemInfo before it is
      // shown, so the field opens already filled in. This is the only dialog here that is given
      // data before display.
      viewModel.InstrumentName = Managers.SystemInfo.InstrumentName;
      DialogService.DisplayDialogBox(
                                     DialogStatus.Idle,
                                     viewModel.Title,
                                     viewModel,
                                     false,
                                     this);
    }

    #endregion
  }
}
