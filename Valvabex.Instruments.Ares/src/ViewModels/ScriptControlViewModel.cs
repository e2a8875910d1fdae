/*
 * Runs one protocol inside a dialog. The constructor calls Start, which asks the managers for a
 * ProtocolRunner, attaches its start, message and end events plus a pause callback, and launches
 * it asynchronously. Runner messages become CurrentInstruction. Each pause turns the offered
 * choices into ActionViewModels split between CenterActions and BottomActions, and enables
 * OptionCommand until a choice is resumed. When the run ends, the runner is detached, the run
 * info, result and system info are kept for binding, and the current dialog closes with true.
 */
using Valvabex.ClientCore;
using Valvabex.Instruments.Ares.Properties;
using Valvabex.Instruments.Ares.Services;
using Valvabex.Protocols;
using Valvabex.UI.ViewModels;
using Valvabex.UI.ViewModels.Dialogs;
using System;
using System.Collections.ObjectModel;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Valvabex.Results;
using Valvabex.Generics.Business;
using Valvabex.Generics;

namespace Valvabex.Instruments.Ares.ViewModels
{
  public class ScriptControlViewModel : AresViewModelBase
  {
    private readonly Protocol _protocol;
    /// <summary>
    /// Splits a pause option such as "Retry:Left" into a name and a dock side. The greedy first
    /// group means "A:B:Top" gets the name "A:B".
    /// </summary>
    private readonly Regex m_actionRegex = new Regex("^(.+):(Top|Bottom|Right|Left)$");
    private readonly ManagersHelper _managers;
    private ProtocolRunner m_runner;
    private bool _isProtocolRunning;
    private bool _isProtocolRunOver;
    private bool _isAbortStarted;
    private string _currentInstruction;
    private bool _canExecuteAction;
    private readonly ObservableCollection<ActionViewModel> _centerActions;
    private readonly ObservableCollection<ActionViewModel> _bottomActions;

    public ObservableCollection<ActionViewModel> CenterActions
    {
      get { return _centerActions; }
    }

    public ObservableCollection<ActionViewModel> BottomActions
    {
      get { return _bottomActions; }
    }

    private ICommand _optionCommand;
    private ICommand _abortCommand;
    private ICommand _nextCommand;
    private ICommand _backCommand;

    public ScriptControlViewModel(Protocol protocol,
                                         IViewModelsNavigation navigationController,
                                         IDialogService dialogService,
                                         ManagersHelper managers)
      : base(navigationController, dialogService, managers)
    {
      Validations.NotNull(protocol, "protocol");
      Validations.NotNull(managers, "managers");
      this._managers = managers;
      this._centerActions = new ObservableCollection<ActionViewModel>();
      this._bottomActions = new ObservableCollection<ActionViewModel>();
      this._currentInstruction = Resources.CalibrationRunningStepMessage;
      _protocol = protocol;
      // Start runs last, after _managers and _protocol are assigned, because it reads both. The
      // run therefore begins as soon as the view model is constructed.
      Start();
    }

    #region "Command"

    public ICommand NextCommand
    {
      get
      {
        return _nextCommand ?? (_nextCommand = new RelayCommand(ExecuteNext, CanExecuteNext));
      }
    }

    public virtual void ExecuteNext(object parameter)
    {
      // Closes with true, the same result the run-ended path uses. Back closes with false.
      DialogService.CloseCurrentDialog(true);
    }

    public ICommand BackCommand
    {
      get
      {
        return _backCommand ?? (_backCommand = new RelayCommand(ExecuteBack, CanExecuteBack));
      }
    }

    public virtual void ExecuteBack(object parameter)
    {
      DialogService.CloseCurrentDialog(false);
    }

    public ICommand AbortRunCommand
    {
      get
      {
        return _abortCommand ?? (_abortCommand = new RelayCommand(ExecuteAbortRun, CanExecuteAbortRun));
      }
    }

    public bool CanExecuteAbortRun(object parameter)
    {
      // Enabled only between RunStarted and RunEnded, and only until the first abort request, so
      // one run cannot be aborted twice.
      return this._isProtocolRunning && !_isAbortStarted;
    }

    public void ExecuteAbortRun(object parameter)
    {
      try
      {
        m_runner.AbortAsync(); //async
        // The flag is set only after AbortAsync returns without throwing. A failed request
        // therefore leaves abort available and opens no busy indicator.
        _isAbortStarted = true;
        CurrentInstruction = Resources.AbortingIndicatorMessage;
        // This busy box stays up until RunEnded sees _isAbortStarted and closes it.
        DialogService.DisplayDialogBox(DialogStatus.Busy,
                                       Resources.AbortingIndicatorTitle,
                                       Resources.AbortingIndicatorMessage,
                                       true,
                                       this);
      }
      catch (Exception ex)
      {
        ShowError(Resources.AbortFailedMessage, ex, _protocol.DisplayName);
      }
    }

    public virtual bool CanExecuteBack(object parameter)
    {
      return true;
    }

    public virtual bool CanExecuteNext(object parameter)
    {
      return true;
    }

    /// <summary>
    /// Gets the option command.
    /// </summary>
    /// <returns></returns>
    public ICommand OptionCommand
    {
      get
      {
        return _optionCommand ?? (_optionCommand = new RelayCommand(ExecuteOption, CanExecuteOption));
      }
    }

    /// <summary>
    /// Command CanExecute Predicate
    /// </summary>
    /// <param name="parameter">The parameter.</param>
    /// <returns></returns>
    public bool CanExecuteOption(object parameter)
    {
      return _canExecuteAction;
    }

    /// <summary>
    /// Command Execute Method
    /// </summary>
    /// <param name="parameter">The parameter.</param>
    public void ExecuteOption(object parameter)
    {
      try
      {
        // A parameter that is null or is not an ActionViewModel throws inside the try and is
        // reported through ShowError; the run is not resumed.
        ActionViewModel action = (ActionViewModel)parameter;
        // Resume receives the full message text, including any ":Top"-style suffix, not the
        // display name.
        this.m_runner.Resume(action.Action);
        // Options are disabled only after Resume succeeds, so after a failure the user can choose
        // again.
        _canExecuteAction = false;
        this.CurrentInstruction = Resources.CalibrationRunningStepMessage;
      }
      catch (Exception ex)
      {
        ShowError(Resources.FailedToResumeMessage, ex, _protocol.DisplayName);
      }
    }
    #endregion

    public string CurrentInstruction
    {
      get
      {
        return _currentInstruction;
      }
      set
      {
        _currentInstruction = value;
        OnPropertyChanged("CurrentInstruction");
      }
    }

    public void Start()
    {
      m_runner = _managers.CreateProtocolRunner(_protocol);
      // The handlers and the pause callback are attached before RunAsync, so events raised as soon
      // as the run begins still reach this view model.
      m_runner.RunStarted += this.m_runner_RunStarted;
      m_runner.RunMessageReceived += this.m_runner_RunMessageReceived;
      m_runner.RunEnded += this.m_runner_RunEnded;
      m_runner.RunPausedCallback = this.HandleWaitForMessage;
      m_runner.RunAsync();
    }

    private void m_runner_RunMessageReceived(object sender, RunMessageEventArgs e)
    {
      CurrentInstruction = e.Message;
    }

    private void m_runner_RunStarted(object sender, EventArgs e)
    {
      IsProtocolRunning = true;
      // Makes WPF re-query CanExecute, so the abort command becomes enabled now that
      // IsProtocolRunning is true.
      CommandManager.InvalidateRequerySuggested();
    }

    private void m_runner_RunEnded(object sender, RunEndedEventArgs e)
    {
      // Handlers are detached and the action lists cleared first. m_runner is null from here on,
      // so nothing below may use it.
      TerminateRunner();
      ProcessProtocolError(e);

      // Any status other than Passed shows the aborted message, filled in with the run's
      // AbortReason.
      CurrentInstruction = (e.RunInfo.Status == ProtocolRunStatus.Passed) ?
      Resources.RunCompletedStatusMessage : string.Format(Resources.RunAbortedStatusMessage, e.RunInfo.AbortReason);

      RunInfo = e.RunInfo;
      RunResult = e.Result;
      SystemInfo = Managers.SystemInfo;

      // Closes the busy indicator opened by ExecuteAbortRun before the dialog itself closes.
      if (_isAbortStarted)
      {
        DialogService.CloseBusyIndicator();
      }
      IsProtocolRunning = false;
      IsProtocolRunOver = true;
      // Resetting the abort flag lets CanExecuteAbortRun work again if the run flags are set once
      // more.
      _isAbortStarted = false;
      DialogService.CloseCurrentDialog(true);
    }

    private void TerminateRunner()
    {
      // Clears pending pause options, so no leftover buttons remain once the run is gone.
      this._centerActions.Clear();
      this._bottomActions.Clear();
      m_runner.RunStarted -= this.m_runner_RunStarted;
      m_runner.RunMessageReceived -= this.m_runner_RunMessageReceived;
      m_runner.RunEnded -= this.m_runner_RunEnded;
      m_runner = null;
    }

    public ProtocolRunInfo RunInfo
    {
      get; set;
    }

    public Result RunResult
    {
      get; set;
    }

    public SystemInfo SystemInfo
    {
      get; private set;
    }

    public bool IsProtocolRunning
    {
      get { return _isProtocolRunning; }
      set
      {
        _isProtocolRunning = value;
        OnPropertyChanged("IsProtocolRunning");
      }
    }

    public bool IsProtocolRunOver
    {
      get { return _isProtocolRunOver; }
      set
      {
        _isProtocolRunOver = value;
        OnPropertyChanged("IsProtocolRunOver");
      }
    }

    /// <summary>
    /// Rebuilds both option lists at each pause. A message matching the regex becomes a centre
    /// action with a name and dock side; for example, "Retry:Left" gives Name "Retry" and Dock
    /// Left. Any other message, such as "Cancel", becomes a bottom action named by its whole text.
    /// Action always keeps the full message for Resume.
    /// </summary>
    private void HandleWaitForMessage(string[] messages)
    {
      this._centerActions.Clear();
      this._bottomActions.Clear();
      foreach (string message in messages)
      {
        ActionViewModel viewModel = new ActionViewModel()
        {
          Action = message,
        };
        Match match = m_actionRegex.Match(message);
        if (match.Success)
        {
          viewModel.Name = match.Groups[1].Value;
          // The regex admits only Top, Bottom, Right or Left, all members of Dock, so this parse
          // cannot fail on a matched message.
          viewModel.Dock = (Dock)Enum.Parse(typeof(Dock), match.Groups[2].Value);
          _centerActions.Add(viewModel);
        }
        else
        {
          viewModel.Name = message;
          _bottomActions.Add(viewModel);
        }
      }
      // Enables OptionCommand; ExecuteOption turns it off again after a successful resume.
      _canExecuteAction = true;
    }
  }

  /// <summary>
  /// Plain data for one pause option: Action is the text sent back to the runner, Name is the
  /// label, and Dock is set only for centre actions.
  /// </summary>
  public class ActionViewModel
  {
    public string Action
    {
      get;
      set;
    }

    public string Name
    {
      get;
      set;
    }

    public Dock Dock
    {
      get;
      set;
    }
  }
}
