namespace Valvabex.UI.ViewModels
{
    /// <summary>
    /// The main window's view model: holds the screen shown (CurrentViewModel). The screen left is
    /// deactivated and the new one is given this main view model and activated.
    /// </summary>
    public class MainViewModel : ItemViewModel
    {
        private ViewModelBase _currentViewModel;
        private bool _isInstrumentInitialized;

        public static string ApplicationName { get; set; }

        public ViewModelBase CurrentViewModel
        {
            get { return _currentViewModel; }
            set
            {
                if (_currentViewModel != value)
                {
                    var oldValue = _currentViewModel;
                    _currentViewModel = value;
                    OnCurrentViewModelChanged(oldValue, value);
                    OnPropertyChanged("CurrentViewModel");
                }
            }
        }

        /// <summary>
        /// Set true once the instrument is ready; the change to true runs OnInstrumentInitialized.
        /// </summary>
        public bool IsInstrumentInitialized
        {
            get { return _isInstrumentInitialized; }
            set
            {
                if (_isInstrumentInitialized != value)
                {
                    _isInstrumentInitialized = value;
                    OnPropertyChanged("IsInstrumentInitialized");
                    if (value)
                        OnInstrumentInitialized();
                }
            }
        }

        protected virtual void OnCurrentViewModelChanged(ViewModelBase oldValue, ViewModelBase newValue)
        {
            var oldItem = oldValue as ItemViewModel;
            if (oldItem != null)
                oldItem.IsActive = false;
            var newItem = newValue as ItemViewModel;
            if (newItem != null)
            {
                newItem.MainViewModel = this;
                newItem.IsActive = true;
            }
        }

        protected virtual void OnInstrumentInitialized()
        {
        }
    }
}
