using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Windows;

using Valvabex.UI.ViewModels.Dialogs;

namespace Valvabex.UI.ViewModels
{
    /// <summary>
    /// Manages the navigation between the screens
    /// </summary>
    public abstract class NavigationController : IViewModelsNavigation
    {
        /// <summary>
        /// Backing field for DialogService; the setter must run OnDialogServiceChanged so event
        /// handlers move from the old service to the new one.
        /// </summary>
        private IDialogService _dialogService;

        #region Constructors and Initialization
        /// <summary>
        /// Initializes a new instance of <b>NavigationController</b> class.
        /// </summary>
        /// <param name="mainViewModel">The <see cref="MainViewModel"/> instance used with this controller.</param>
        public NavigationController(MainViewModel mainViewModel)
        {
            // The main view model is held here because every screen change is written to its
            // CurrentViewModel.
            MainViewModel = mainViewModel;
            // Starts empty, so CreateViewModel with defaults passes only the caller's arguments
            // until a subclass fills this list.
            DefaultParameters = new List<object>();
            // Holds the screens left behind by forward navigation; Back pops from it and Home
            // clears it.
            NavigationStack = new Stack<ViewModelBase>();
        }
        #endregion
        #region Properties
        /// <summary>
        /// Gets or sets the home view model.
        /// </summary>
        /// <value>
        /// The home view model.
        /// </value>
        public ViewModelBase HomeViewModel { get; set; }
        /// <summary>
        /// Gets or sets the main view model instance used with this controller.
        /// </summary>
        /// <value>
        /// The main view model.
        /// </value>
        public MainViewModel MainViewModel { get; set; }
        /// <summary>
        /// Gets the number of navigation steps available in this controller.
        /// </summary>
        public int NavigationStepsCount
        {
            // Home and Back are enabled only while this count is above zero.
            get { return NavigationStack.Count; }
        }
        /// <summary>
        /// Gets or sets the default parameters used in this controller.
        /// </summary>
        /// <value>
        /// The default parameters.
        /// </value>
        protected List<object> DefaultParameters { get; set; }
        /// <summary>
        /// Gets or sets the navigation stack.
        /// </summary>
        /// <value>
        /// The navigation stack.
        /// </value>
        protected Stack<ViewModelBase> NavigationStack { get; set; }
        /// <summary>
        /// Gets or sets the help view model.
        /// </summary>
        /// <value>
        /// The help view model.
        /// </value>
        protected HelpViewModel HelpViewModel { get; set; }
        /// <summary>
        /// Gets or sets the <see cref="IDialogService"/> instance that the application uses.
        /// </summary>
        protected IDialogService DialogService
        {
            get { return _dialogService; }
            set
            {
                // The old value is kept so its dialog events can be unhooked after the new service
                // is set.
                var oldvalue = _dialogService;
                _dialogService = value;
                OnDialogServiceChanged(oldvalue);
            }
        }
        /// <summary>
        /// Gets or sets the data context for the current dialog.
        /// </summary>
        /// <value>
        /// The current dialog.
        /// </value>
        protected object CurrentDialog { get; set; }
        /// <summary>
        /// Gets or sets the flag indicating whether the Internal Tuning Mode is enabled. This mode provides internal help to the user.
        /// </summary>
        protected bool IsInternalTuningMode { get; set; }

        #endregion

        #region Methods
        /// <summary>
        /// Sets the current view model.
        /// </summary>
        /// <param name="viewModel">The view model.</param>
        protected virtual void SetCurrentViewModel(ViewModelBase viewModel)
        {
            // Goes straight to the main view model: no history entry and no deactivation check.
            // Callers that need history use NavigateTo.
            MainViewModel.CurrentViewModel = viewModel;
        }
        /// <summary>
        /// Navigates to the specified view model.
        /// </summary>
        /// <param name="viewModel">The view model.</param>
        /// <remarks>If specified parameter is not null and the current view model is not null it will be pushed into the navigation stack.
        /// If the new view model is <see cref="HomeViewModel">home view model</see> the navigation stack will be cleared.
        /// If specified parameter is null then nothing will happen.</remarks>
        protected virtual void NavigateTo(ViewModelBase viewModel)
        {
            // A null target is ignored, so the current screen and the history stay as they are.
            if (viewModel == null)
                return;
            // A null parameter skips the None/Help short cut, so the current screen's
            // CanDeactivate is always asked and may cancel the move.
            if (!CanDeactivateCurrentViewModel(null))
                return;
            // On the first navigation nothing is current, so nothing is pushed and the history
            // stays empty.
            if (MainViewModel.CurrentViewModel != null)
            {
                // Going home resets the history rather than adding to it, so Back is not offered
                // from the home screen.
                if (viewModel != HomeViewModel)
                    NavigationStack.Push(MainViewModel.CurrentViewModel);
                else
                    NavigationStack.Clear();
            }
            // Runs after the history update, so the pushed entry is the screen being left.
            SetCurrentViewModel(viewModel);
        }
        /// <summary>
        /// Navigates to the view model of specified type.
        /// </summary>
        /// <typeparam name="T">Type of view model.</typeparam>
        /// <remarks><see cref="CreateViewModel{T}"/> method will be used to create view model instance and pass defaults parameters to the created view model.</remarks>
        protected virtual void NavigateTo<T>()
            where T : ViewModelBase
        {
            // Only the default parameters are passed, so T needs a public constructor taking
            // exactly DefaultParameters.Count arguments.
            var viewModel = CreateViewModel<T>(true);
            NavigateTo(viewModel);
        }
        /// <summary>
        /// Navigates to the view model of specified type.
        /// </summary>
        /// <typeparam name="T">Type of view model.</typeparam>
        /// <param name="paramList">
        /// Any number of parameters of any type to be passed to view model instance with any defaults parameters.
        /// </param>
        /// <remarks><see cref="CreateViewModel{T}(params object[])"/> method will be used to create view model instance and pass defaults parameters and the specified
        /// parameters to the created view model.</remarks>
        protected virtual void NavigateTo<T>(params object[] paramList)
            where T : ViewModelBase
        {
            // The default parameters come first, then the caller's, in that order; the
            // constructor's signature must match that order.
            var viewModel = CreateViewModel<T>(true, paramList);
            NavigateTo(viewModel);
        }
        /// <summary>
        /// Creates the view model of specified type. The constructor with right count of arguments will be used to create view model instance.
        /// </summary>
        /// <typeparam name="T">Type of view model.</typeparam>
        /// <param name="addDeafultParams">If set to <c>true</c> default parameters will be passed to view model constructor.</param>
        /// <param name="paramList">The parameter list.</param>
        /// <returns>
        /// View model instance.
        /// </returns>
        /// <exception cref="ArgumentException">If type arument's constructor that matches the specified parameters cannot be found.</exception>
        protected virtual T CreateViewModel<T>(bool addDeafultParams, params object[] paramList)
            where T : ViewModelBase
        {
            // Only public instance constructors are considered; they are matched by argument count
            // alone, not by argument types.
            var constructors = typeof(T).GetConstructors(BindingFlags.Instance | BindingFlags.Public);
            // Count of defaults plus caller arguments. Example: 2 defaults and 1 argument need a
            // 3-parameter constructor. Math.Max cannot change the result because both counts are
            // zero or more.
            var paramsCount = addDeafultParams ? Math.Max(paramList.Length + DefaultParameters.Count, 0) : paramList.Length;
            // When several constructors have that count, the first one returned by reflection is
            // used, so the choice is not fixed by argument types.
            var ctor = constructors.Where(p => p.GetParameters().Length == paramsCount).FirstOrDefault();
            // Built in the same order the count was based on: defaults first, then paramList.
            var ps = new List<object>();
            if (addDeafultParams)
                ps.AddRange(DefaultParameters);
            foreach (var p in paramList)
                ps.Add(p);
            var context = ps.ToArray();
            // The check happens after the argument array is built, but nothing has been invoked
            // yet, so a failure leaves no partial state.
            if (ctor == null)
                throw new ArgumentException(string.Format("Cannot create an instance of {0}.", typeof(T)));
            // A wrong argument type makes Invoke throw; it is not reported as the
            // ArgumentException above.
            return ctor.Invoke(context) as T;
        }
        /// <summary>
        /// Gets the value indicated whether specified tyoe inherits from another type.
        /// </summary>
        /// <typeparam name="T">Type of object to inherit from.</typeparam>
        /// <param name="type">The type that being checked whether it inherits from specified type.</param>
        /// <returns><c>true</c> if specified type inherits from <paramref name="type"/>, <c>false</c> otherwise.</returns>
        protected static bool InheritsFrom<T>(Type type)
        {
            // The walk compares each BaseType, so a type never counts as inheriting from itself,
            // and interfaces are never matched.
            var baseValue = typeof(T);
            while (type != null)
            {
                // Example: for C : B : A, InheritsFrom<A>(typeof(C)) sees B, then A, and returns
                // true.
                if (type.BaseType == baseValue)
                    return true;
                type = type.BaseType;
            }
            return false;
        }
        /// <summary>
        /// Called when dialog service changed.
        /// </summary>
        /// <param name="oldDialog">The old dialog.</param>
        protected virtual void OnDialogServiceChanged(IDialogService oldDialog)
        {
            // The new service is subscribed before the old one is unsubscribed. Setting the same
            // instance again leaves a single subscription because the removal comes last.
            if (DialogService != null)
            {
                DialogService.DialogClosed += OnDialogClosed;
                DialogService.DialogOpened += OnDialogOpened;
            }
            if (oldDialog != null)
            {
                oldDialog.DialogClosed -= OnDialogClosed;
                oldDialog.DialogOpened -= OnDialogOpened;
            }
        }
        /// <summary>
        /// Called when dialog box is closed.
        /// </summary>
        /// <param name="sender">Event sender.</param>
        /// <param name="e">Argument.</param>
        protected virtual void OnDialogClosed(object sender, DialogEventArgs e)
        {
            // Clearing this makes help lookup fall back to the screen alone once a dialog closes.
            CurrentDialog = null;
        }
        /// <summary>
        /// Called when dialog box is opened.
        /// </summary>
        /// <param name="sender">Event sender.</param>
        /// <param name="e">Argument.</param>
        protected virtual void OnDialogOpened(object sender, DialogEventArgs e)
        {
            // The open dialog's data context is kept so help can use the dialog's help context
            // when the screen gives none.
            CurrentDialog = e.DialogContext.DialogDataContext;
        }
        /// <summary>
        /// Gets the help topic to display according to specified navigation type and <see cref="IViewModel">view model</see>.
        /// </summary>
        /// <param name="parameter">Navigation parameter.</param>
        /// <param name="viewModel">The view model.</param>
        /// <returns>Help topic.</returns>
        protected virtual HelpTopic GetHelpTopic(NavigationCommandParameter parameter, ItemViewModel viewModel)
        {
            // Help lookup order: the screen's own HelpParameter first, then the open dialog's
            // HelpParameter or type name, else an empty suffix.
            var helpViewModel = HelpViewModel;
            // Assumes the current screen is IHelpAware; CanNavigateTo(Help) requires that before
            // Help is enabled.
            var helpAware = viewModel as IHelpAware;
            string helpParameter = "";
            if (helpAware.HelpParameter != null)
                helpParameter = helpAware.HelpParameter as string;
            else if (CurrentDialog != null)
            {
                var dialog = CurrentDialog as IHelpAware;
                if (dialog != null)
                {
                    if (dialog.HelpParameter != null)
                        helpParameter = dialog.HelpParameter as string;
                    else
                        helpParameter = dialog.GetType().Name;
                }
            }
            var typename = helpAware.GetType();
            // The topic id is the screen type name plus the suffix. Example: screen type
            // "RunScreen" with suffix "Setup" gives "RunScreenSetup".
            var topicid = typename.Name + helpParameter;

            // Topics are matched on ContextType, and the first match wins if there are duplicates.
            HelpTopic topic = helpViewModel.HelpTopics.Where(p => p.ContextType == topicid).FirstOrDefault();
            if (topic == null)
            {
                // Second try: the suffix on its own, so one topic can serve several screens.
                if (!string.IsNullOrEmpty(helpParameter))
                    topic = helpViewModel.HelpTopics.Where(p => p.ContextType == helpParameter).FirstOrDefault();
                // In tuning mode the missing id is copied to the clipboard so a topic can be added
                // for it. Clipboard errors are ignored so they cannot stop help from opening.
                if (IsInternalTuningMode)
                {
                    try
                    {
                        Clipboard.SetText(topicid);
                    }
                    catch { }
                }
            }
            // The caller never gets null; it gets a placeholder topic with no content instead.
            if (topic == null)
            {
                string title = "Help";
                if (IsInternalTuningMode)
                    title = string.Format("Help ID not found ({0})", topicid);
                topic = new HelpTopic(title, null, null);
            }
            return topic;
        }
        /// <summary>
        /// Opens the help.
        /// </summary>
        /// <param name="parameter">Navigation parameter.</param>
        /// <remarks>This method gets help topic for specified navigation parameter and opens help view in a dialog box.</remarks>
        private void OpenHelp(NavigationCommandParameter parameter)
        {
            // Any failure while finding or showing help becomes a message box, so help cannot
            // crash navigation.
            try
            {
                string title = "Help";
                // Null when the current screen is not an ItemViewModel; in that case the exception
                // is reported through the catch below.
                ItemViewModel itemViewModel = MainViewModel.CurrentViewModel as ItemViewModel;
                var topic = GetHelpTopic(parameter, itemViewModel);
                HelpViewModel.OpenTopic(topic);
                if (topic != null)
                {
                    title = topic.Title;
                    if (IsInternalTuningMode && topic.HelpContentSource != null)
                        title = title + " [" + topic.HelpContentSource.Substring(topic.HelpContentSource.LastIndexOf("/") + 1) + "]";
                }
                DialogService.DisplayDialogBox(DialogStatus.Help, title, HelpViewModel, false, itemViewModel);
            }
            catch (Exception ex)
            {
                DialogService.ShowMessageBox("Error opening help: " + Environment.NewLine + ex.Message, "Help Error", MessageBoxButton.OK, MessageBoxImage.Stop, null);
            }
        }
        /// <summary>
        /// Determines whether this instance can deactivate current view model according to specified navigation parameter.
        /// </summary>
        /// <param name="parameter">Navigation parameter.</param>
        /// <returns><c>true</c> if current view model can be deactivated, <c>false</c> otherwise.</returns>
        /// <remarks><see cref="IViewModel">View models</see> that implement <see cref="INavigationItem2"/> interface can cancel deactivation process.
        /// Help navigation type never cancel deactivation process because no view model will ever be activated.</remarks>
        private bool CanDeactivateCurrentViewModel(NavigationCommandParameter parameter)
        {
            // None and Help never leave the current screen, so they are never refused.
            if (parameter != null)
            {
                if (parameter.NavigationType == NavigationType.None || parameter.NavigationType == NavigationType.Help)
                    return true;
            }
            INavigationItem2 navItem = MainViewModel.CurrentViewModel as INavigationItem2;
            // Screens without INavigationItem2 can always be left.
            return navItem == null || navItem.CanDeactivate(parameter);
        }
        #endregion

        #region IViewModelsNavigation Members
        /// <summary>
        /// Determines whether this instance can navigate to another view model according to the specified navigation parameter.
        /// </summary>
        /// <param name="parameter">The flag indicates the way the navigation is going to be done.</param>
        /// <returns>A value indicating whether it is possible to navigate to another view model or not.</returns>
        public virtual bool CanNavigateTo(NavigationCommandParameter parameter)
        {
            // The parameter must not be null here; NavigationItemViewModel checks for null before
            // calling.
            var navigationType = parameter.NavigationType;
            switch (navigationType)
            {
                case NavigationType.Home:
                    // Home needs history even when HomeViewModel is set, so it is disabled on the
                    // first screen.
                    return NavigationStepsCount > 0;
                case NavigationType.Back:
                    return NavigationStepsCount > 0;
                case NavigationType.Help:
                    var helpAware = MainViewModel.CurrentViewModel as IHelpAware;
                    // Help needs both a help view model and a current screen that can supply a
                    // help context.
                    return HelpViewModel != null && helpAware != null;
                case NavigationType.None:
                default:
                    return true;
            }
        }
        /// <summary>
        /// Navigates from current view model to another view model according to the specified navigation parameter.
        /// </summary>
        /// <param name="parameter">Navigation type.</param>
        public virtual void NavigateTo(NavigationCommandParameter parameter)
        {
            // The current screen may veto the move. Home, Back and Exit are all subject to this
            // check.
            if (!CanDeactivateCurrentViewModel(parameter))
                return;
            switch (parameter.NavigationType)
            {
                case NavigationType.Home:
                    // With no home view model set, Home does nothing and keeps the history.
                    if (HomeViewModel != null)
                    {
                        NavigationStack.Clear();
                        SetCurrentViewModel(HomeViewModel);
                    }
                    break;
                case NavigationType.Back:
                    // Pop throws on an empty stack. CanNavigateTo guards Back; direct callers must
                    // do the same. The popped screen is not pushed again, so Back only ever goes
                    // backward.
                    SetCurrentViewModel(NavigationStack.Pop());
                    break;
                case NavigationType.Help:
                    OpenHelp(parameter);
                    break;
                case NavigationType.Exit:
                    // Exit closes the main window and leaves the history as it is.
                    Application.Current.MainWindow.Close();
                    break;
                case NavigationType.None:
                // Next is not handled by this controller; wizards move through their own commands.
                case NavigationType.Next:
                default:
                    break;
            }
        }

        #endregion

    }
}
