namespace Valvabex.UI.ViewModels
{
    /// <summary>
    /// A screen or dialog presenter: it has a title, knows the main view model, and is told when it
    /// becomes active (shown) or inactive (left).
    /// </summary>
    public class ItemViewModel : ViewModelBase
    {
        private string _title;
        private bool _isActive;
        private bool _isEnabled = true;

        public string Title
        {
            get { return _title; }
            set
            {
                if (_title != value)
                {
                    _title = value;
                    OnPropertyChanged("Title");
                }
            }
        }

        public MainViewModel MainViewModel { get; set; }

        /// <summary>
        /// Setting it to true runs OnActivated, back to false runs OnDeactivated; setting the same
        /// value again does nothing.
        /// </summary>
        public bool IsActive
        {
            get { return _isActive; }
            set
            {
                if (_isActive != value)
                {
                    _isActive = value;
                    OnPropertyChanged("IsActive");
                    if (value)
                        OnActivated();
                    else
                        OnDeactivated();
                }
            }
        }

        public bool IsEnabled
        {
            get { return _isEnabled; }
            set
            {
                if (_isEnabled != value)
                {
                    _isEnabled = value;
                    OnPropertyChanged("IsEnabled");
                }
            }
        }

        protected virtual void OnActivated()
        {
        }

        protected virtual void OnDeactivated()
        {
        }
    }
}
