/*
 * Pairs list items with a selection flag and gives a collection of them that can be filled in
 * bulk. A container raises PropertyChanged only when IsSelected actually changes. AddRange can
 * write to the inner list silently and then raise one Reset, so bound views rebuild once instead
 * of per item.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;

namespace Valvabex.Portal.UI.ViewModels
{
    /// <summary>
    /// Wraps an item shown in a selectable list.
    /// </summary>
    public class SelectableContainer<T> : INotifyPropertyChanged
    {
        private bool _isSelected;

        public SelectableContainer(T content)
        {
            Content = content;
        }

        public T Content { get; }

        public bool IsSelected
        {
            get { return _isSelected; }
            set
            {
                // Assigning the current value again raises no event.
                if (_isSelected != value)
                {
                    _isSelected = value;
                    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(IsSelected)));
                }
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;
    }

    public class SelectableObservableCollection<T> : ObservableCollection<SelectableContainer<T>>
    {
        /// <summary>
        /// Adds the items, after emptying the list when clear is set; with singleNotification the
        /// list reports one reset instead of one change per item.
        /// </summary>
        public void AddRange(IEnumerable<SelectableContainer<T>> items, bool clear, bool singleNotification)
        {
            if (clear)
            {
                // Clearing the inner list raises no Remove events. The Reset below accounts for
                // the removal.
                Items.Clear();
            }
            foreach (var item in items)
            {
                // Items.Add is silent, while Add raises one Add event per item.
                if (singleNotification)
                    Items.Add(item);
                else
                    Add(item);
            }
            // Reset is also sent when clear is set but singleNotification is not, because the
            // silent Clear still needs announcing. For example, clear=true with three items gives
            // three Add events, then one Reset.
            if (clear || singleNotification)
            {
                OnPropertyChanged(new PropertyChangedEventArgs("Count"));
                OnPropertyChanged(new PropertyChangedEventArgs("Item[]"));
                OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
            }
        }
    }
}
