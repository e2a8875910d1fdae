using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Windows.Data;

namespace Valvabex.UI.ViewModels
{
    /// <summary>
    /// Represents the wizard view model. The wizard is a <see cref="IViewModel">view model</see> that consists of collection of items
    /// that implement <see cref="IWizardItem"/> interface. These items can be moved back and forth, etc. To move to another items, use <see cref="CollectionView">CollectionView</see>
    /// that wraps collection of <see cref="Items">items</see> and exposes controlling methods.
    /// </summary>
    public class WizardViewModel : ItemViewModel
    {
        /// <summary>
        /// The view over Items that tracks the current position; all move methods go through it.
        /// </summary>
        private CollectionView _wizardItems;
        private ObservableCollection<ViewModelBase> _items;
        private ViewModelBase _currentItem;
        private int _movingDirection;
        private ViewModelBase _previousCurrentItem;
        private object _context;
        /// <summary>
        /// Set while SetCurrentItem moves the view, so the CurrentChanged handler does not apply
        /// the same change twice.
        /// </summary>
        private bool _skipCurrentChange;
        /// <summary>
        /// Initializes a new instance of <b>WizardViewModel</b> class.
        /// </summary>
        public WizardViewModel()
        {
            // Reading Items here creates the collection and hooks its change handler before the
            // view wraps it.
            _wizardItems = new CollectionView(Items);
            _wizardItems.CurrentChanged += new System.EventHandler(WizardItems_CurrentChanged);
            _wizardItems.CurrentChanging += new System.ComponentModel.CurrentChangingEventHandler(WizardItems_CurrentChanging);
        }
        /// <summary>
        /// Handles the CurrentChanging event of the WizardItems control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.ComponentModel.CurrentChangingEventArgs"/> instance containing the event data.</param>
        private void WizardItems_CurrentChanging(object sender, CurrentChangingEventArgs e)
        {
        }
        /// <summary>
        /// Gets or sets the current wizard item in the wizard to activate.
        /// </summary>
        /// <remarks>Normally, this value is automatically generated when calling one of the move methods.</remarks>
        public ViewModelBase CurrentItem
        {
            get { return _currentItem; }
            set
            {
                // Compared by reference; assigning the same item raises no notification.
                if (_currentItem != value)
                {
                    _currentItem = value;
                    OnPropertyChanged("CurrentItem");
                }
            }
        }
        /// <summary>
        /// Gets collection of items in this wizard.
        /// </summary>
        public ObservableCollection<ViewModelBase> Items
        {
            get
            {
                if (_items == null)
                {
                    _items = new ObservableCollection<ViewModelBase>();
                    // Hooked once, at creation, so every add or remove sets up the wizard link on
                    // the items.
                    _items.CollectionChanged += new NotifyCollectionChangedEventHandler(Items_CollectionChanged);
                }
                return _items;
            }
        }
        /// <summary>
        /// Gets the moving direction. If it greater then zero, the movement to next item was requested (forward), if it is less then zero, movement to previous
        /// item it requested (backward). In any other case it is internal movement in the wizard.
        /// </summary>
        public int MovingDirection
        {
            get { return _movingDirection; }
            // 1 means forward, -1 backward, 0 an internal jump such as MoveTo or MoveToFirstItem.
            set
            {
                if (_movingDirection != value)
                {
                    _movingDirection = value;
                    OnPropertyChanged("MovingDirection");
                }
            }
        }
        /// <summary>
        /// Gets the previous current item.
        /// </summary>
        public ViewModelBase PreviousCurrentItem
        {
            get { return _previousCurrentItem; }
            set
            {
                if (_previousCurrentItem != value)
                {
                    _previousCurrentItem = value;
                    OnPropertyChanged("PreviousCurrentItem");
                }
            }
        }
        /// <summary>
        /// Gets or sets the wizard context.
        /// </summary>
        public object Context
        {
            get { return _context; }
            set
            {
                if (_context != value)
                {
                    _context = value;
                    OnPropertyChanged("Context");
                }
            }
        }
        /// <summary>
        /// Moves to specified item. When this method is called from an item in wizard that implements <see cref="IWizardItem"/> interface, care must be taken not to cause
        /// circular movements.
        /// </summary>
        /// <param name="item">Destination wizard view model item.</param>
        public virtual void MoveTo(ViewModelBase item)
        {
            // The direction is set before the move, so CurrentChanged handlers already see the new
            // value.
            MovingDirection = 0;
            // An item not in Items leaves the view with no current item, so CurrentItem becomes
            // null.
            _wizardItems.MoveCurrentTo(item);
        }
        /// <summary>
        /// Moves to first wizard item.
        /// </summary>
        public virtual void MoveToFirstItem()
        {
            MovingDirection = 0;
            _wizardItems.MoveCurrentToFirst();
        }
        /// <summary>
        /// Moves to next wizard item.
        /// </summary>
        public virtual void MoveToNextItem()
        {
            MovingDirection = 1;
            // At the last item the view moves past the end and CurrentItem becomes null;
            // CanMoveToNextItem guards the command path.
            _wizardItems.MoveCurrentToNext();
        }
        /// <summary>
        /// Moves to previous wizard item.
        /// </summary>
        public virtual void MoveToPreviousItem()
        {
            MovingDirection = -1;
            _wizardItems.MoveCurrentToPrevious();
        }
        /// <summary>
        /// Moves to last wizard item.
        /// </summary>
        public virtual void MoveToLastItem()
        {
            // Moving to the last item counts as forward.
            MovingDirection = 1;
            _wizardItems.MoveCurrentToLast();
        }

        /// <summary>
        /// Determines whether wizard with specified reference can move to first item.
        /// </summary>
        /// <returns>True if wizard can move to first item, false otherwise.</returns>
        public virtual bool CanMoveToFirstItem()
        {
            // Also true before any item is current (position -1), so Abort is available then.
            return _wizardItems.CurrentPosition != 0 && _wizardItems.Count > 0;
        }
        /// <summary>
        /// Determines whether wizard with specified reference can move to next item.
        /// </summary>
        /// <returns>True if wizard can move to next item, false otherwise.</returns>
        public virtual bool CanMoveToNextItem()
        {
            // With no item current (position -1), Next is allowed and moves to the first item.
            return _wizardItems.CurrentPosition != _wizardItems.Count - 1 && _wizardItems.Count > 0;
        }
        /// <summary>
        /// Determines whether wizard with specified reference can move to previous item.
        /// </summary>
        /// <returns>True if wizard can move to previous item, false otherwise.</returns>
        public virtual bool CanMoveToPreviousItem()
        {
            // Requires a position above zero, so it is false both on the first item and with no
            // current item.
            return _wizardItems.CurrentPosition > 0 && _wizardItems.Count > 0;
        }
        /// <summary>
        /// Determines whether wizard with specified reference can move to last item.
        /// </summary>
        /// <returns>True if wizard can move to last item, false otherwise.</returns>
        public virtual bool CanMoveToLastItem()
        {
            return _wizardItems.CurrentPosition != _wizardItems.Count - 1 && _wizardItems.Count > 0;
        }
        /// <summary>
        /// Resets the wizard. This will clear up any flags specified internally.
        /// </summary>
        public virtual void Reset()
        {
        }
        /// <summary>
        /// Sets the current item of the wizard.
        /// </summary>
        /// <param name="item">The destination wizard item.</param>
        /// <param name="moveToNext">When true, the movement to next item is requested, when false, the movement to previous item, when null none indicated.</param>
        public void SetCurrentItem(ViewModelBase item, bool? moveToNext)
        {
            // Null keeps the previous direction unchanged.
            if (moveToNext != null)
                MovingDirection = moveToNext.Value ? 1 : -1;
            // The item is adopted by this wizard even if it is not in Items. The view then has no
            // current item, but CurrentItem still shows it.
            if (item is WizardItemViewModel)
                (item as WizardItemViewModel).Wizard = this;
            // The flag suppresses the CurrentChanged handler so the update below runs exactly
            // once, even when the view's position does not change.
            _skipCurrentChange = true;
            _wizardItems.MoveCurrentTo(item);
            _skipCurrentChange = false;
            // The old item is read after the view moves but before CurrentItem is set, so
            // PreviousCurrentItem records the screen being left.
            var oldCurrent = CurrentItem;
            CurrentItem = item;
            OnCurrentItemChanged(oldCurrent);
        }
        /// <summary>
        /// Called when current item has been changed.
        /// </summary>
        /// <param name="oldCurrent">The previous current item.</param>
        protected virtual void OnCurrentItemChanged(ViewModelBase oldCurrent)
        {
            // Every wizard move changes the shown screen directly, without the navigation
            // controller's history or veto.
            MainViewModel.CurrentViewModel = CurrentItem;
            PreviousCurrentItem = oldCurrent;
        }
        /// <summary>
        /// Called when the Items collection has changed.
        /// </summary>
        /// <param name="e">The <see cref="NotifyCollectionChangedEventArgs">NotifyCollectionChangedEventArgs</see> arguments.</param>
        protected virtual void OnItemsCollectionChanged(NotifyCollectionChangedEventArgs e)
        {
            // Runs over the whole collection on every change, not just the new items, so
            // MainViewModel is copied again to every item.
            foreach (var p in Items)
            {
                var wp = p as WizardItemViewModel;
                if (wp != null)
                {
                    wp.Wizard = this;
                    // Items take the wizard's MainViewModel as it is when they change; setting it
                    // on the wizard later does not reach items that were already added.
                    wp.MainViewModel = MainViewModel;
                }
            }
        }
        /// <summary>
        /// Handles the CollectionChanged event of the Items control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="NotifyCollectionChangedEventArgs">NotifyCollectionChangedEventArgs</see> instance containing the event data.</param>
        private void Items_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            OnItemsCollectionChanged(e);
        }
        /// <summary>
        /// Handles the CurrentChanged event of the _wizardItems control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.EventArgs"/> instance containing the event data.</param>
        private void WizardItems_CurrentChanged(object sender, System.EventArgs e)
        {
            // The flag is set during SetCurrentItem, which updates CurrentItem itself.
            if (_skipCurrentChange)
                return;
            var oldCurrent = CurrentItem;
            // Null when the view has moved past either end.
            CurrentItem = _wizardItems.CurrentItem as ViewModelBase;
            OnCurrentItemChanged(oldCurrent);
        }
    }
}
