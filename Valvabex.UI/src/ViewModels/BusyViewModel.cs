/*
 * Holds bindable state for a busy indicator: a message, remaining-time text, whether abort is
 * offered, and an abort command. Executing the command sets AbortIsRequested and raises Abort, so
 * running work can poll the flag or react to the event. Each setter raises PropertyChanged only
 * when the value actually changes.
 */
namespace Valvabex.UI.ViewModels
{
    using System;
    using System.Windows.Input;

    public class BusyViewModel : ViewModelBase
    {
        private bool _isBusy;
        private bool _abortIsRequested;
        private RelayCommand _abortCommand;
        /// <summary>
        /// Abort is offered by default.
        /// </summary>
        private bool _canAbort = true;
        private string _busyMessage = "busy message";
        private string _timeRemaining = "";

        public BusyViewModel()
        {
        }

        /// <summary>
        /// Assigns through the properties, so both values raise PropertyChanged if they differ from
        /// the defaults.
        /// </summary>
        public BusyViewModel(string busyMessage, bool canAbort)
        {
            BusyMessage = busyMessage;
            CanAbort = canAbort;
        }

        public bool CanAbort
        {
            get { return _canAbort; }
            set
            {
                if (_canAbort != value)
                {
                    _canAbort = value;
                    OnPropertyChanged("CanAbort");
                }
            }
        }

        public bool IsBusy
        {
            get { return _isBusy; }
            set
            {
                if (_isBusy != value)
                {
                    _isBusy = value;
                    OnPropertyChanged("IsBusy");
                }
            }
        }

        public string BusyMessage
        {
            get
            {
                return _busyMessage;
            }
            set
            {
                if (_busyMessage != value)
                {
                    _busyMessage = value;
                    OnPropertyChanged("BusyMessage");
                }
            }
        }

        public string TimeRemaining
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

        public bool AbortIsRequested
        {
            get { return _abortIsRequested; }
            set
            {
                if (_abortIsRequested != value)
                {
                    _abortIsRequested = value;
                    OnPropertyChanged("AbortIsRequested");
                }
            }
        }

        public ICommand AbortCommand
        {
            get
            {
                // Created on first access; its CanExecute follows CanAbort.
                if (_abortCommand == null)
                {
                    _abortCommand = new RelayCommand(p =>
                            this.ExecuteAbort(p),
                            p => this.CanExecuteAbort(p));
                }
                return _abortCommand;
            }
        }

        public event EventHandler<EventArgs> Abort;
        protected virtual void OnAbort(EventArgs args)
        {
            if (Abort != null)
                Abort(this, args);
        }

        public virtual bool CanExecuteAbort(object parameter)
        {
            return CanAbort;
        }

        /// <summary>
        /// The flag is set before the event fires, so handlers already see AbortIsRequested as
        /// true; nothing in this class resets it.
        /// </summary>
        public virtual void ExecuteAbort(object parameter)
        {
            AbortIsRequested = true;
            OnAbort(EventArgs.Empty);
        }
    }
}
