/*
 * Wraps one instrument connection for the UI. It exposes connection state, the current product, a
 * busy flag, a status text and a newest-first log, and raises change events that other view models
 * subscribe to. The product is replaced whenever the connection reports a connection change and
 * whenever ReloadProduct reads it again from storage; each replacement raises ProductChanged.
 */
using Valvabex.ClientCore;
using Valvabex.Generics;
using Valvabex.Generics.Business;
using Valvabex.Generics.Windows;
using Valvabex.Products;
using Valvabex.UI.Common;
using System;
using System.Windows.Input;
using Valvabex.UI.ViewModels;

namespace Valvabex.UI.InstrumentViewModel
{
    public class InstrumentViewModel : ViewModelBase
    {
        
        private Product _product;
        private bool _isBusy;
        private bool _hasSelfTestPassed;
        private string _statusMessage;
        private CustomObservableCollection<string> _logMessages;

        
        public InstrumentViewModel(InstrumentConnection connection)
        {
            connection.NotNull("Connection must not null");
            Connection = connection;
            // Each connection change copies Connection.Product into Product, so the product
            // follows connect and disconnect.
            Connection.IsConnectedChanged += OnIsConnectedChanged;
            ClearLogMessagesCommand = new RelayCommand(ExecuteClearLogMessages, CanExecuteClearLogMessages);
            CopyLogMessagesToClipboardCommand = new RelayCommand(ExecuteCopyLogMessagesToClipboard, CanExecuteCopyLogMessagesToClipboard);
        }

        /// <summary>
        /// Connected means the connection holds a non-empty session ID.
        /// </summary>
        public bool IsConnected { get { return Connection.SessionID != Guid.Empty; } }
        public bool IsBusy 
        {
            get { return _isBusy; }
            set {
                // Events fire only on a real change, and IsBusyChanged is raised before the
                // PropertyChanged notification.
                if (_isBusy != value)
                {
                    _isBusy = value;
                    OnIsBusyChanged(EventArgs.Empty);
                    OnPropertyChanged(nameof(IsBusy));
                }
            }
        }

        public Product Product 
        {
            get { return _product;}
            private set
            {
                // There is no equality check: assigning the same product still raises
                // ProductChanged, and no PropertyChanged is raised for Product.
                _product = value;
                OnProductChanged(EventArgs.Empty);
            }
        }

        public InstrumentConnection Connection { get; private set; }
        public SystemInfo SystemInfo { get { return Connection.SystemInfo; } }

        public bool HasSelfTestPassed
        {
            get { return _hasSelfTestPassed; }
            set
            {
                _hasSelfTestPassed = value;
                OnPropertyChanged(nameof(HasSelfTestPassed));
            }
        }

        public string StatusMessage
        {
            get { return _statusMessage; }
            set
            {
                if (_statusMessage != value)
                {
                    _statusMessage = value;
                    OnPropertyChanged(nameof(StatusMessage));
                }
            }
        }


        public CustomObservableCollection<string> LogMessages
        {
            get
            {
                // Created on first access, so LogMessages never returns null.
                if(_logMessages == null)
                {
                    _logMessages = new CustomObservableCollection<string>();
                }
                return _logMessages;
            }
        }
        /// <summary>
        /// Needs a product already loaded. It fetches the stored product with the same ID and
        /// assigns it, which raises ProductChanged.
        /// </summary>
        public void ReloadProduct()
        {
            Product.NotNull("Product has not been loaded");
            var id = Product.ID;
            var instrument = Connection.StorageHelper.RetrieveObject<Product>(id);
            Product = instrument;
        }

        protected void AddLogMessage(string message, DateTime dateTime, string dateTimeFormat = "hh:mm:ss.fff tt")
        {
            // Inserting at index 0 keeps the newest entry first. The format gains a space before
            // the colon: at 14:05:03.250 with message "Ready", the default format gives
            // "02:05:03.250 PM : Ready".
            LogMessages.Insert(0, string.Format("{0:" + dateTimeFormat + " }: {1}", dateTime, message));
        }
        public virtual void AddLogMessage(string message)
        {
            AddLogMessage(message, DateTime.Now);
        }

        public event EventHandler<EventArgs> ProductChanged;
        protected virtual void OnProductChanged(EventArgs args)
        {
            if (ProductChanged != null)
                ProductChanged.Invoke(this, args);
        }

        public event EventHandler<EventArgs> EquipmentChanged;
        protected virtual void OnEquipmentChanged()
        {
            if (EquipmentChanged != null)
                EquipmentChanged.Invoke(this, EventArgs.Empty);
        }

        public event EventHandler<EventArgs> IsBusyChanged;
        protected virtual void OnIsBusyChanged(EventArgs args)
        {
            if (IsBusyChanged != null)
                IsBusyChanged.Invoke(this, args);
        }

        private void OnIsConnectedChanged(object sender, EventArgs e)
        {
            Product = Connection.Product;
            OnPropertyChanged(nameof(IsConnected));
        }

        #region ClearLogMessages Command
        public ICommand ClearLogMessagesCommand { get; private set; }

        public virtual void ExecuteClearLogMessages(object parameter)
        {
            LogMessages.Clear();
        }

        public virtual bool CanExecuteClearLogMessages(object parameter)
        {
            return true;
        }
        #endregion

        #region CopyLogMessagesToClipboard Command
        public ICommand CopyLogMessagesToClipboardCommand { get; private set; }

        public virtual void ExecuteCopyLogMessagesToClipboard(object parameter)
        {
            // Copies the entries newest first, one per line.
            Clipboard.CopyThis(string.Join(Environment.NewLine, LogMessages));
        }

        public virtual bool CanExecuteCopyLogMessagesToClipboard(object parameter)
        {
            // The command is disabled while the log is empty.
            return LogMessages.Count > 0;
        }
        #endregion
    }
}
