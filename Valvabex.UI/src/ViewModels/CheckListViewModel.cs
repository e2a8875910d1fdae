/*
 * A checklist whose items are confirmed one at a time through ConfirmItemCommand, while
 * ConfirmCommand is enabled only once every item is confirmed. With MustCheckItemsOrder set, an
 * item can be confirmed only after the one before it.
 */
namespace Valvabex.UI.ViewModels
{
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.Linq;
    using System.Windows.Input;

    public class CheckListViewModel : ViewModelBase
    {
        private readonly ObservableCollection<CheckListItemViewModel> _checkListItems;
        private RelayCommand _confirmItemCommand;
        private RelayCommand _confirmCommand;
        private bool _mustCheckItemsOrder;
        private string _message;

        /// <summary>
        /// Wraps each string as a new, unconfirmed item.
        /// </summary>
        public CheckListViewModel(IEnumerable<string> checkListStrings)
        {
            _checkListItems = new ObservableCollection<CheckListItemViewModel>();
            foreach (string str in checkListStrings)
            {
                _checkListItems.Add(new CheckListItemViewModel() { Message = str });
            }
        }

        /// <summary>
        /// Copies the given items into a new collection; the item objects themselves are shared
        /// with the caller.
        /// </summary>
        public CheckListViewModel(IEnumerable<CheckListItemViewModel> checkListItems)
        {
            _checkListItems = new ObservableCollection<CheckListItemViewModel>();
            foreach (CheckListItemViewModel item in checkListItems)
            {
                _checkListItems.Add(item);
            }
        }

        public ObservableCollection<CheckListItemViewModel> CheckListItems
        {
            get { return _checkListItems; }
        }

        public bool MustCheckItemsOrder
        {
            get { return _mustCheckItemsOrder; }
            set
            {
                if (_mustCheckItemsOrder != value)
                {
                    _mustCheckItemsOrder = value;
                    OnPropertyChanged("MustCheckItemsOrder");
                }
            }
        }

        public string Message
        {
            get { return _message; }
            set
            {
                if (_message != value)
                {
                    _message = value;
                    OnPropertyChanged("Message");
                }
            }
        }

        public ICommand ConfirmItemCommand
        {
            get
            {
                if (_confirmItemCommand == null)
                {
                    _confirmItemCommand = new RelayCommand(p =>
                            this.ExecuteConfirmItem(p),
                            p => this.CanExecuteConfirmItem(p));
                }
                return _confirmItemCommand;
            }
        }

        public virtual bool CanExecuteConfirmItem(object parameter)
        {
            int ind = CheckListItems.IndexOf(parameter as CheckListItemViewModel);
            // Trace for items A, B and C with order enforced: A has index 0 and is always allowed,
            // and B is allowed only once A is confirmed. A parameter that is not in the list gives
            // index -1 and is allowed as well.
            return (!MustCheckItemsOrder || ind <= 0 || CheckListItems[ind - 1].IsConfirmed);
        }

        /// <summary>
        /// The parameter must be a CheckListItemViewModel; anything else makes the as cast yield
        /// null and the assignment throw.
        /// </summary>
        public virtual void ExecuteConfirmItem(object parameter)
        {
            (parameter as CheckListItemViewModel).IsConfirmed = true;
        }

        public ICommand ConfirmCommand
        {
            get
            {
                if (_confirmCommand == null)
                {
                    _confirmCommand = new RelayCommand(p =>
                            this.ExecuteConfirm(p),
                            p => this.CanExecuteConfirm(p));
                }
                return _confirmCommand;
            }
        }

        /// <summary>
        /// An empty checklist has 0 of 0 items confirmed, so it can be confirmed at once.
        /// </summary>
        public virtual bool CanExecuteConfirm(object parameter)
        {
            int confirmed = _checkListItems.Where(i => i.IsConfirmed).Count();
            int count = _checkListItems.Count;
            return confirmed == count;
        }

        /// <summary>
        /// Does nothing here; override it to act on confirmation.
        /// </summary>
        public virtual void ExecuteConfirm(object parameter)
        {
        }
    }
}
