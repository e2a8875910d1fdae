using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;

namespace Valvabex.UI.Common
{
    /// <summary>
    /// An observable collection whose notifications can be paused for a batch of changes: while
    /// IsPaused is set nothing is notified, clearing it notifies one Reset.
    /// </summary>
    public class CustomObservableCollection<T> : ObservableCollection<T>
    {
        private bool _isPaused;

        public CustomObservableCollection()
        {
        }

        public CustomObservableCollection(IEnumerable<T> items)
            : base(items)
        {
        }

        public bool IsPaused
        {
            get { return _isPaused; }
            set
            {
                if (_isPaused == value)
                    return;
                _isPaused = value;
                if (!value)
                {
                    OnPropertyChanged(new PropertyChangedEventArgs("Count"));
                    OnPropertyChanged(new PropertyChangedEventArgs("Item[]"));
                    OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
                }
            }
        }

        protected override void OnCollectionChanged(NotifyCollectionChangedEventArgs e)
        {
            if (!_isPaused)
                base.OnCollectionChanged(e);
        }

        protected override void OnPropertyChanged(PropertyChangedEventArgs e)
        {
            if (!_isPaused)
                base.OnPropertyChanged(e);
        }
    }

    /// <summary>
    /// One status message of a running operation.
    /// </summary>
    public class StatusString
    {
        public string Message { get; set; }

        public override string ToString()
        {
            return Message;
        }
    }
}
