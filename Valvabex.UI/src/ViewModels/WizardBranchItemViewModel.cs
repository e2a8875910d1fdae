namespace Valvabex.UI.ViewModels
{
    /// <summary>
    /// Implements an item in a wizard branch. This class represents a wizard item view model item that has a branch and it can interact with items specified
    /// by branch home item, previous and next items. When one of these items is not specified, the corresponding wizard command of the parent wizard is used.
    /// </summary>
    public class WizardBranchItemViewModel : WizardItemViewModel
    {
        /// <summary>
        /// These explicit targets take priority over the wizard's own sequence; when one is null,
        /// the base wizard command is used.
        /// </summary>
        private ItemViewModel _homeItem;
        private ItemViewModel _previousItem;
        private ItemViewModel _nextItem;

        /// <summary>
        /// Initializes a new instance of <b>WizardBranchItemViewModel</b> class.
        /// </summary>
        public WizardBranchItemViewModel()
        {
        }
        /// <summary>
        /// Initializes a new instance of <b>WizardBranchItemViewModel</b> class.
        /// </summary>
        /// <param name="wizard">A parent wizard for this wizard branch item.</param>
        /// <param name="homeItem">Item to use as home item when moving to another branch using abort command. This will be used in absence
        /// of an explicit wizard's item (the item in wizard's item list).</param>
        /// <param name="previousItem">Item to use as previous item when moving to another branch using back command. This will be used in absence
        /// of an explicit wizard's item (the item in wizard's item list).</param>
        public WizardBranchItemViewModel(WizardViewModel wizard, ItemViewModel homeItem, ItemViewModel previousItem)
            : base(wizard)
        {
            // This overload has no next item, so Next always follows the wizard order.
            _homeItem = homeItem;
            _previousItem = previousItem;
            // The main view model is taken from the home item so direct screen changes work
            // without a wizard.
            if (homeItem != null)
                MainViewModel = homeItem.MainViewModel;
        }
        /// <summary>
        /// Initializes a new instance of <b>WizardBranchItemViewModel</b> class.
        /// </summary>
        /// <param name="wizard">The wizard.</param>
        /// <param name="homeItem">Item to use as home item when moving to another branch using abort command. This will be used in absence
        /// of an explicit wizard's item (the item in wizard's item list).</param>
        /// <param name="previousItem">Item to use as previous item when moving to another branch using back command. This will be used in absence
        /// of an explicit wizard's item (the item in wizard's item list).</param>
        /// <param name="nextItem">Item to use as next item when moving to another branch using next command. This will be used in absence
        /// of an explicit wizard's item (the item in wizard's item list).</param>
        public WizardBranchItemViewModel(WizardViewModel wizard, ItemViewModel homeItem, ItemViewModel previousItem, ItemViewModel nextItem)
            : base(wizard)
        {
            _homeItem = homeItem;
            _previousItem = previousItem;
            _nextItem = nextItem;
            if (homeItem != null)
                MainViewModel = homeItem.MainViewModel;
        }
        /// <summary>
        /// Determines whether <see cref="WizardItemViewModel.AbortCommand">AbortCommand</see> can be executed by calling <see cref="WizardItemViewModel.CanExecuteAbort">CanExecuteAbort</see>.
        /// </summary>
        /// <param name="parameter">Command parameter.</param>
        /// <returns>True if there is home item or wizard is not null and wizard <see cref="ItemViewModel.CanExecuteAbort">can move to first item</see>.</returns>
        public override bool CanExecuteAbort(object parameter)
        {
            // Any explicit home item enables Abort, even when the wizard is already on its first
            // item.
            return HomeItem != null || base.CanExecuteAbort(parameter);
        }
        /// <summary>
        /// Determines whether <see cref="WizardItemViewModel.BackCommand">BackCommand</see> can be executed by calling <see cref="WizardItemViewModel.CanExecuteBack">CanExecuteBack</see>.
        /// </summary>
        /// <param name="parameter">Command parameter.</param>
        /// <returns>True if there is previous item or wizard is not null and wizard <see cref="ItemViewModel.CanExecuteBack">can move to previous item</see>.</returns>
        public override bool CanExecuteBack(object parameter)
        {
            return PreviousItem != null || base.CanExecuteBack(parameter);
        }
        /// <summary>
        /// Determines whether <see cref="WizardItemViewModel.NextCommand">NextCommand</see> can be executed by calling <see cref="WizardItemViewModel.CanExecuteNext">CanExecuteNext</see>.
        /// </summary>
        /// <param name="parameter">Command parameter.</param>
        /// <returns>True if there is next item or wizard is not null and wizard <see cref="ItemViewModel.CanExecuteNext">can move to next item</see>.</returns>
        public override bool CanExecuteNext(object parameter)
        {
            return NextItem != null || base.CanExecuteNext(parameter);
        }
        /// <summary>
        /// Executes the abort.
        /// </summary>
        /// <param name="parameter">Command parameter.</param>
        public override void ExecuteAbort(object parameter)
        {
            if (HomeItem != null)
            {
                // Passing null to SetCurrentItem keeps the current MovingDirection.
                if (Wizard != null)
                    Wizard.SetCurrentItem(HomeItem, null);
                else
                    MainViewModel.CurrentViewModel = HomeItem;
            }
            else
                base.ExecuteAbort(parameter);
        }
        /// <summary>
        /// Executes the back command.
        /// </summary>
        /// <param name="parameter">Command parameter.</param>
        public override void ExecuteBack(object parameter)
        {
            if (PreviousItem != null)
            {
                if (Wizard != null)
                    Wizard.SetCurrentItem(PreviousItem, false);
                else
                    MainViewModel.CurrentViewModel = PreviousItem;
            }
            else
                base.ExecuteBack(parameter);
        }
        /// <summary>
        /// Executes the next command.
        /// </summary>
        /// <param name="parameter">Command parameter.</param>
        public override void ExecuteNext(object parameter)
        {
            if (NextItem != null)
            {
                if (Wizard != null)
                    Wizard.SetCurrentItem(NextItem, true);
                else
                    MainViewModel.CurrentViewModel = NextItem;
            }
            else
                base.ExecuteNext(parameter);
        }
        /// <summary>
        /// Gets or sets an item in a wizard to use as a home item.
        /// </summary>
        /// <remarks>If an explicit wizard's item is provided it will be used only.</remarks>
        public ItemViewModel HomeItem
        {
            get { return _homeItem; }
            set
            {
                // Setting a new target also raises change notification for the resolved property.
                if (_homeItem != value)
                {
                    _homeItem = value;
                    OnPropertyChanged("HomeItem");
                    OnPropertyChanged("HomeItemResolved");
                }
            }
        }
        /// <summary>
        /// Gets or sets an item in a wizard to use as a previous item.
        /// </summary>
        /// <remarks>If an explicit wizard's item is provided that one will be used only.</remarks>.
        public ItemViewModel PreviousItem
        {
            get { return _previousItem; }
            set
            {
                if (_previousItem != value)
                {
                    _previousItem = value;
                    OnPropertyChanged("PreviousItem");
                    OnPropertyChanged("PreviousItemResolved");
                }
            }
        }
        /// <summary>
        /// Gets or sets an item in a wizard to use as a next item.
        /// </summary>
        /// <remarks>If an explicit wizard's item is provided that one will be used only.</remarks>
        public ItemViewModel NextItem
        {
            get { return _nextItem; }
            set
            {
                if (_nextItem != value)
                {
                    _nextItem = value;
                    OnPropertyChanged("NextItem");
                    OnPropertyChanged("NextItemResolved");
                }
            }
        }
        /// <summary>
        /// Gets the home item resolved.
        /// </summary>
        /// <value>
        /// The home item resolved.
        /// </value>
        public ItemViewModel HomeItemResolved
        {
            get
            {
                // Fallback is the wizard's first item; null when there is no wizard or it has no
                // items.
                if (HomeItem != null)
                    return HomeItem;
                // Items[0] may not be an ItemViewModel, and the "as" cast then gives null.
                if (Wizard != null && Wizard.Items != null && Wizard.Items.Count > 0)
                    return Wizard.Items[0] as ItemViewModel;
                return null;
            }
        }
        /// <summary>
        /// Gets the previous item resolved.
        /// </summary>
        /// <value>
        /// The previous item resolved.
        /// </value>
        public ItemViewModel PreviousItemResolved
        {
            get
            {
                if (PreviousItem != null)
                    return PreviousItem;
                if (Wizard != null && Wizard.Items != null)
                {
                    // IndexOf is -1 when this item is not in the wizard, and the check below then
                    // returns null.
                    var i = Wizard.Items.IndexOf(this);
                    // The first item has no previous item. Example: at index 2 this returns
                    // Items[1].
                    if (i > 0)
                        return Wizard.Items[i - 1] as ItemViewModel;
                }
                return null;
            }
        }

        /// <summary>
        /// Gets the next item resolved.
        /// </summary>
        /// <value>
        /// The next item resolved.
        /// </value>
        public ItemViewModel NextItemResolved
        {
            get
            {
                if (NextItem != null)
                    return NextItem;
                if (Wizard != null && Wizard.Items != null)
                {
                    // Adding one makes the "not found" result of -1 become 0, which the check
                    // below rejects.
                    var i = Wizard.Items.IndexOf(this) + 1;
                    // Example: with 3 items, index 1 gives Items[2]; the last item gives null.
                    if (i > 0 && i < Wizard.Items.Count)
                        return Wizard.Items[i] as ItemViewModel;
                }
                return null;
            }
        }
    }
}
