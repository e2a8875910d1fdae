/*
 * Shows WPF dialogs, message boxes, a help window and a busy indicator for view models, and
 * reports their opening and closing through events. DisplayDialogBox picks a style for the status,
 * builds the window in CreateDialogWindow and then shows it. Normal dialogs are modal and kept on
 * a stack, so that _currentDialog is always the top one. The help window is modeless and the busy
 * indicator sits in its own field; neither of them is stacked. The Closed, Closing and
 * DialogOpened handlers keep the stack, IsDialogOpened and CurrentDialogTitle in step, and then
 * raise the public events.
 */
using Valvabex.UI.Controls;
using Valvabex.UI.ViewModels;
using Valvabex.UI.ViewModels.Dialogs;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;

namespace Valvabex.UI.Common
{
  public class DialogsProvider : DependencyObject, IDialogService, IDialogService2
    {
        public static readonly DependencyProperty NormalDialogStyleProperty =
           DependencyProperty.Register("NormalDialogStyle", typeof(Style), typeof(DialogsProvider), new PropertyMetadata());

        public static readonly DependencyProperty ErrorDialogStyleProperty =
           DependencyProperty.Register("ErrorDialogStyle", typeof(Style), typeof(DialogsProvider), new PropertyMetadata());

        public static readonly DependencyProperty WarningDialogStyleProperty =
           DependencyProperty.Register("WarningDialogStyle", typeof(Style), typeof(DialogsProvider), new PropertyMetadata());

        public static readonly DependencyProperty BusyDialogStyleProperty =
           DependencyProperty.Register("BusyDialogStyle", typeof(Style), typeof(DialogsProvider), new PropertyMetadata());

        public static readonly DependencyProperty HelpDialogStyleProperty =
           DependencyProperty.Register("HelpDialogStyle", typeof(Style), typeof(DialogsProvider), new PropertyMetadata());

        public static readonly DependencyProperty HelpAboutDialogStyleProperty =
           DependencyProperty.Register("HelpAboutDialogStyle", typeof(Style), typeof(DialogsProvider), new PropertyMetadata());

        public static readonly DependencyProperty CheckListDialogStyleProperty =
           DependencyProperty.Register("CheckListDialogStyle", typeof(Style), typeof(DialogsProvider), new PropertyMetadata());
       
        public static readonly DependencyProperty CurrentDialogTitleProperty =
           DependencyProperty.Register("CurrentDialogTitle", typeof(string), typeof(DialogsProvider), new PropertyMetadata(new PropertyChangedCallback(OnCurrentDialogTitleChanged)));

        /// <summary>
        /// Routes the static property callback to the overridable instance method. It assumes the
        /// target is a DialogsProvider.
        /// </summary>
        private static void OnCurrentDialogTitleChanged(DependencyObject target, DependencyPropertyChangedEventArgs e)
        {
            (target as DialogsProvider).OnCurrentDialogTitleChanged(e.OldValue as string, e.NewValue as string);
        }

        /// <summary>
        /// Writes a title set from outside into the open dialog's context, which updates that
        /// dialog's title. OnDialogOpened moves the title the other way, from the context into this
        /// property.
        /// </summary>
        protected virtual void OnCurrentDialogTitleChanged(string oldTitle, string newTitle)
        {
            if (_currentDialog != null)
            {
                (_currentDialog.DataContext as DialogContext).DialogTitle = newTitle;
            }
        }

        public static readonly DependencyProperty IsDialogOpenedProperty =
            DependencyProperty.Register("IsDialogOpened", typeof(bool), typeof(DialogsProvider), new PropertyMetadata());
      
        /// <summary>
        /// The top of _dialogs, or null when no normal dialog is open; Dialog_Closed moves it down
        /// the stack.
        /// </summary>
        private DialogWindow _currentDialog;
        /// <summary>
        /// The busy indicator window, cleared in Dialog_Closed once it closes.
        /// </summary>
        private DialogWindow _busyDialog;
        /// <summary>
        /// The single modeless help window; DisplayDialogBox reuses it while it stays open.
        /// </summary>
        private DialogWindow _helpDialog;
        /// <summary>
        /// Open normal dialogs, newest on top. Busy and help windows are never pushed here.
        /// </summary>
        private Stack<DialogWindow> _dialogs;

        public DialogsProvider()
        {
            _dialogs = new Stack<DialogWindow>();
        }

        public Style NormalDialogStyle
        {
            get { return (Style)GetValue(NormalDialogStyleProperty); }
            set { SetValue(NormalDialogStyleProperty, value); }
        }

        public Style ErrorDialogStyle
        {
            get { return (Style)GetValue(ErrorDialogStyleProperty); }
            set { SetValue(ErrorDialogStyleProperty, value); }
        }

        public Style WarningDialogStyle
        {
            get { return (Style)GetValue(WarningDialogStyleProperty); }
            set { SetValue(WarningDialogStyleProperty, value); }
        }

        public Style BusyDialogStyle
        {
            get { return (Style)GetValue(BusyDialogStyleProperty); }
            set { SetValue(BusyDialogStyleProperty, value); }
        }

        public Style HelpDialogStyle
        {
            get { return (Style)GetValue(HelpDialogStyleProperty); }
            set { SetValue(HelpDialogStyleProperty, value); }
        }

        public Style HelpAboutDialogStyle
        {
            get { return (Style)GetValue(HelpAboutDialogStyleProperty); }
            set { SetValue(HelpAboutDialogStyleProperty, value); }
        }

        public Style CheckListDialogStyle
        {
            get { return (Style)GetValue(CheckListDialogStyleProperty); }
            set { SetValue(CheckListDialogStyleProperty, value); }
        }
       
        public string CurrentDialogTitle
        {
            get { return (string)GetValue(CurrentDialogTitleProperty); }
            set { SetValue(CurrentDialogTitleProperty, value); }
        }

        /// <summary>
        /// Maps the status to one of the style properties. Any status not listed, such as Idle or
        /// None, gives null, and the window then keeps the style from UpdateDefaultStyle.
        /// </summary>
        public virtual Style PrepareDialogStyle(DialogStatus status, object dataContext)
        {
            Style style = null;
            switch (status)
            {
                case DialogStatus.Normal:   style = NormalDialogStyle;        break;
                case DialogStatus.Error:    style = ErrorDialogStyle;         break;
                case DialogStatus.Warning:  style = WarningDialogStyle;       break;
                case DialogStatus.Busy:     style = BusyDialogStyle;          break;
                case DialogStatus.Help:     style = HelpDialogStyle;          break;
                case DialogStatus.HelpAbout:style = HelpAboutDialogStyle;     break;
                case DialogStatus.CheckList:style = CheckListDialogStyle;     break;
            }
            return style;
        }

        /// <summary>
        /// Disables the owner while a message box is up and returns its earlier IsEnabled value, so
        /// the caller can restore it afterwards.
        /// </summary>
        private bool PrepareMessage(ItemViewModel owner, MessageBoxImage icon)
         {
            bool isActive = false;
            if (owner != null)
            {
                isActive = owner.IsEnabled;
                owner.IsEnabled = false;
            }
            IsDialogOpened = true;
            return isActive;
         }

        public bool IsDialogOpened
        {
            get { return (bool)GetValue(IsDialogOpenedProperty); }
            set { SetValue(IsDialogOpenedProperty, value); }
        }

        /// <summary>
        /// Returns the window's DialogWindowResult for modal dialogs, and true at once for the help
        /// window, since Show does not block.
        /// </summary>
        public bool DisplayDialogBox(DialogStatus status, string title, object dataContext, bool hideDefaultActions, ItemViewModel owner)
        {
            // An idle or plain box with just a message is a busy indicator (see DialogStatus.Idle).
            if ((status == DialogStatus.Idle || status == DialogStatus.None) && dataContext is string)
            {
                status = DialogStatus.Busy;
            }
            // Saves the owner's IsEnabled state before disabling it, so it can be restored after
            // the dialog returns.
            bool isActive = false;
            if (owner != null)
            {
                isActive = owner.IsEnabled;
                owner.IsEnabled = false;
            }
            bool dialogResult;

            var dialgWindowStyle = PrepareDialogStyle(status, dataContext);
            if (status != DialogStatus.Help)
            {
                // Opening any dialog other than help closes an open help window first.
                CloseHelpDialog();
                DialogWindow dialog = CreateDialogWindow(status, title, dataContext, hideDefaultActions, dialgWindowStyle);
                // Sets the first application window as owner; the 0.8 factors below use its
                // current size. For example, an owner of 1000 by 800 gives a dialog of 800 by 640.
                dialog.Owner = Application.Current.Windows[0];
                // Subscribes before the window is shown, so that the opening, closing and closed
                // events all reach this class.
                dialog.Closed += Dialog_Closed;
                dialog.Closing += Dialog_Closing;
                dialog.DialogOpened += Dialog_Opened;
                dialog.Width = dialog.Owner.ActualWidth * 0.8;
                dialog.Height = dialog.Owner.ActualHeight * 0.8;
                (dialog.DataContext as DialogContext).Owner = owner;
                // Blocks until the dialog closes; Dialog_Closed has already popped the stack by
                // the time DialogWindowResult is read.
                dialog.ShowDialog();
                dialogResult = dialog.DialogWindowResult;
            }
            else
            {
                dialogResult = true;
                if (_helpDialog == null)
                {
                    DialogWindow dialog = CreateDialogWindow(status, title, dataContext, hideDefaultActions, dialgWindowStyle);
                    // Stored before Show so that Dialog_Opened can already recognise this window
                    // and skip it.
                    _helpDialog = dialog;
                    dialog.Owner = Application.Current.Windows[0];
                    dialog.Closed += Dialog_Closed;
                    dialog.Closing += Dialog_Closing;
                    dialog.DialogOpened += Dialog_Opened;
                    dialog.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                    dialog.Show();
                }
                else
                {
                    // An open help window gets a fresh context, so its bindings switch to the new
                    // title and content, and it is brought to the front.
                    DialogContext context = new DialogContext();
                    _helpDialog.DataContext = context;
                    context.DialogTitle = title;
                    context.DialogDataContext = dataContext;
                    context.Owner = owner;
                    _helpDialog.Activate();                                    
                }
            }
            // Undoes the IsActive = true from CreateDialogWindow. The help path reaches this right
            // after Show, so the presenter is marked inactive while the help window is still open.
            ItemViewModel presenter = dataContext as ItemViewModel;
            if (presenter != null)
            {
                presenter.IsActive = false;
            }
            if (owner != null)
            {
                owner.IsEnabled = isActive;
            }
            return dialogResult;
        }

        /// <summary>
        /// Creates the window type for the status and sets button visibility and help command. It
        /// registers the window as current, stacked or busy, wraps the data in a DialogContext and
        /// applies the style last.
        /// </summary>
        private DialogWindow CreateDialogWindow(DialogStatus status, string title, object dataContext, bool hideDefaultActions, Style dialgWindowStyle)
        {
            DialogWindow dialog;
            if (status == DialogStatus.Busy)
            {
                dialog = new BusyDialogWindow();
            }
            else if (status == DialogStatus.Help)
            {
                dialog = new HelpDialogWindow();
            }
            else dialog = new DialogWindow();

            // Hides both default buttons; HelpAbout hides only Cancel.
            if (hideDefaultActions)
            {
                dialog.ActionButtonVisibility = Visibility.Collapsed;
                dialog.CancelButtonVisibility = Visibility.Collapsed;
            }

            if (status == DialogStatus.HelpAbout)
            {
                dialog.CancelButtonVisibility = Visibility.Collapsed;
            }

            var presenter = dataContext as ItemViewModel;

            if (presenter != null)
            {
                presenter.IsActive = true;
            }

            var helpAware = dataContext as IHelpAware;

            // The help button shows only when the data offers a non-null HelpCommand.
            if (helpAware != null && helpAware.HelpCommand != null)
            {
                dialog.HelpButtonVisibility = Visibility.Visible;
                dialog.HelpCommand = helpAware.HelpCommand;
            }
            else dialog.HelpButtonVisibility = Visibility.Collapsed;

            if (status != DialogStatus.Busy && status != DialogStatus.Help)
            {
                // A new normal dialog is owned by the top stacked dialog if that one is still
                // open.
                if (_dialogs.Count > 0)
                {
                    var previosDialog = _dialogs.Peek();
                    if (previosDialog.IsOpen)
                    {
                        dialog.Owner = previosDialog;
                    }
                }
                // Pushing here means every window built on this path must later pass through
                // Dialog_Closed, which pops the stack.
                IsDialogOpened = true;
                _currentDialog = dialog;
                _dialogs.Push(dialog);
                
            }
            else
                if (status == DialogStatus.Busy)
                {
                    // The busy indicator is owned by the current normal dialog if there is one.
                    if (_currentDialog != null)
                    {
                        dialog.Owner = _currentDialog;
                    }
                    _busyDialog = dialog;
                }

            DialogContext context = new DialogContext();
            dialog.DataContext = context;
            context.DialogTitle = title;
            if (status != DialogStatus.Busy)
            {
                context.DialogDataContext = dataContext;
            }
            else
            {
                // Plain data given to a busy dialog is turned into a BusyViewModel from its
                // ToString text; an existing BusyViewModel is used as it is.
                var busyViewModel = dataContext as BusyViewModel;
                if (busyViewModel == null)
                {
                    context.DialogDataContext = new BusyViewModel(dataContext.ToString(), false);
                }
                else
                {
                    context.DialogDataContext = busyViewModel;
                }
            }            

            // Data that implements IDialogCommands supplies the button commands; button captions
            // change only when it gives non-null content.
            var dialogCommands = dataContext as IDialogCommands;
            if (dialogCommands != null)
            {
                dialog.ActionCommand = dialogCommands.ActionCommand;
                dialog.CancelCommand = dialogCommands.CancelCommand;

                if (dialogCommands.ActionCommandContent != null)
                    dialog.ActionButtonContent = dialogCommands.ActionCommandContent;
                if (dialogCommands.CancelCommandContent != null)
                    dialog.CancelButtonContent = dialogCommands.CancelCommandContent;
            }

            // The default style is applied first, so that a style from PrepareDialogStyle, when
            // there is one, replaces it.
            dialog.UpdateDefaultStyle();
            if (dialgWindowStyle != null)
                dialog.Style = dialgWindowStyle;
            return dialog;
        }

        /// <summary>
        /// Shows a modal MessageDialog over the first application window and then sets
        /// IsDialogOpened back from the stack count, because PrepareMessage set it to true.
        /// </summary>
        public virtual MessageBoxResult ShowMessageBox(string message, string caption, MessageBoxButton button, MessageBoxImage icon, string okButtonText,string cancelButtonText, string yesButtonText, string noButtonText, ItemViewModel owner)
        {
            var owningItemViewModelIsEnabled = PrepareMessage(owner, icon);
            
            var result = ShowMessageDialog(message, caption, button, icon, Application.Current.Windows[0], okButtonText,cancelButtonText, yesButtonText, noButtonText);

            IsDialogOpened = _dialogs.Count > 0;

            if (owner != null)
            {
                owner.IsEnabled = owningItemViewModelIsEnabled;
            }            

            return result;
        }

        /// <summary>
        /// Leaves all button captions null, so the MessageDialog keeps its own defaults.
        /// </summary>
        public MessageBoxResult ShowMessageBox(string message, string caption, MessageBoxButton button, MessageBoxImage icon, ItemViewModel owner)
        {
            return ShowMessageBox(message, caption, button, icon, null,null, null, null, owner);
        }

        /// <summary>
        /// Builds the message window, overriding only the captions that were given. If a
        /// MessageBoxOpening handler sets Cancel, the box is never shown and the result is None.
        /// </summary>
        private MessageBoxResult ShowMessageDialog(string message, string caption, MessageBoxButton button, MessageBoxImage icon, Window owner = null, string okButtonText = null,string cancelButtonText = null, string yesButtonText = null, string noButtonText = null)
        {
            var dialog = new MessageDialog();
            dialog.Owner = owner;
            dialog.WindowStartupLocation = WindowStartupLocation.CenterOwner;
            dialog.MessageBoxButton = button;
            dialog.MessageBoxImage = icon;
            dialog.Content = message;
            dialog.Title = caption;

            if (yesButtonText != null)
                dialog.YesButtonText = yesButtonText;

            if (noButtonText != null)
                dialog.NoButtonText = noButtonText;
            
            if (okButtonText != null)
                dialog.OkButtonText = okButtonText;

            if (cancelButtonText != null)
                dialog.CancelButtonText = cancelButtonText;
            
            // Hooked before ShowDialog, so MessageBoxOpened is raised once the window opens.
            dialog.DialogOpened += dialog_DialogOpened;
            MessageBoxOpeningEventArgs args = new MessageBoxOpeningEventArgs(message, caption, icon);
            OnMessageBoxOpening(args);
            if (args.Cancel)
            {
              dialog.MessageBoxResult = MessageBoxResult.None;
            }
            else
            {
              dialog.UpdateDefaultStyle();
              dialog.ShowDialog();
            }
            return dialog.MessageBoxResult;
        }

        /// <summary>
        /// Puts the yes and no captions on the OK and Cancel buttons of an OKCancel box; the result
        /// is true only when OK is chosen.
        /// </summary>
        public bool ShowYesNoMessageBox(string message, string caption, MessageBoxImage icon, string yesText,string noText, ItemViewModel owner)
        {
            return ShowMessageBox(message, caption, MessageBoxButton.OKCancel, icon, yesText, noText, null, null, owner) == MessageBoxResult.OK;
        }
        
        /// <summary>
        /// Closes the busy indicator first, then asks the top dialog to close with the given
        /// result. Returns whether _currentDialog is null at the end.
        /// </summary>
        public bool CloseCurrentDialog(bool dialogResult)
        {
            CloseBusyIndicator();           
           
            if (_currentDialog != null)
            {
                _currentDialog.DialogWindowResult = dialogResult;
                _currentDialog.CloseDialog(dialogResult);
            }
            return _currentDialog == null;
        }

        /// <summary>
        /// Returns whether _busyDialog is null after the close request; Dialog_Closed clears it
        /// once the window has closed.
        /// </summary>
        public bool CloseBusyIndicator()
        {
            if (_busyDialog != null)
            {
                _busyDialog.CloseDialog(true);
            }           
            return _busyDialog == null;
        }      

        /// <summary>
        /// Returns true when there was a help window to close, and false when there was none.
        /// </summary>
        public bool CloseHelpDialog()
        {
            if (_helpDialog != null)
            {
                _helpDialog.CloseDialog(true);                             
                return true;
            }
            return _helpDialog != null;
        }
     
        public event EventHandler<DialogEventArgs> DialogOpened;

        /// <summary>
        /// Copies the current dialog's title into CurrentDialogTitle before raising DialogOpened,
        /// so listeners can read the title from this class.
        /// </summary>
        protected virtual void OnDialogOpened(DialogEventArgs args)
        {
            if (_currentDialog != null)
            {
                DialogContext context = _currentDialog.DataContext as DialogContext;
                CurrentDialogTitle = context.DialogTitle;
            }
            if (DialogOpened != null)
            {
                DialogOpened(this, args);
            }
        }

        public event EventHandler<DialogEventArgs> DialogClosed;

        protected virtual void OnDialogClosed(DialogEventArgs args)
        {
            if (DialogClosed != null)
            {
                DialogClosed(this, args);
            }
        }

        public event EventHandler<DialogClosingEventArgs> DialogClosing;

        protected virtual void OnDialogClosing(DialogClosingEventArgs args)
        {
            if (DialogClosing != null)
            {
                DialogClosing(this, args);
            }
        }

        /// <summary>
        /// Looks through all application windows for the exact MessageDialog type by full name;
        /// subclasses of it are not matched.
        /// </summary>
        public bool IsMessageBoxOpened 
        {
            get
            {
                foreach (var window in Application.Current.Windows)
                {
                    if ((window as Window).GetType().FullName == "Valvabex.UI.Controls.MessageDialog")
                        return true;
                }
                return false;
            }
        }

        /// <summary>
        /// Gives every open MessageDialog the same result and closes it; windows are matched by
        /// full type name, as in IsMessageBoxOpened.
        /// </summary>
        public void CloseAllMessageBoxes(MessageBoxResult result)
        {
            foreach (var window in Application.Current.Windows)
            {
                if ((window as Window).GetType().FullName == "Valvabex.UI.Controls.MessageDialog")
                {                    
                  (window as MessageDialog).MessageBoxResult=result;
                  (window as MessageDialog).Close();                                      
                }
            }
        }

        public event EventHandler<MessageBoxEventArgs> MessageBoxOpened;

        protected virtual void OnMessageBoxOpened(MessageBoxEventArgs args)
        {
            if (MessageBoxOpened != null)
            {
                MessageBoxOpened(this, args);
            }
        }

        public event EventHandler<MessageBoxOpeningEventArgs> MessageBoxOpening;

        protected virtual void OnMessageBoxOpening(MessageBoxOpeningEventArgs args)
        {
            if(MessageBoxOpening!=null)
            {
                MessageBoxOpening(this, args);
            }
        }

        /// <summary>
        /// Busy and help windows raise no DialogOpened; only normal dialogs are reported.
        /// </summary>
        private void Dialog_Opened(object sender, RoutedEventArgs e)
        {
            if (sender == _busyDialog || sender == _helpDialog)
            {
                return;
            }
            DialogEventArgs args = new DialogEventArgs((sender as DialogWindow).DataContext as DialogContext);                       
            OnDialogOpened(args);          
        }

        /// <summary>
        /// Busy and help windows only clear their own field; the help window also hands focus back
        /// to its owner. Any other window is taken to be the stack top, so normal dialogs must
        /// close in the reverse order of opening.
        /// </summary>
        private void Dialog_Closed(object sender, EventArgs e)
        {

            if (sender == _busyDialog)
            {
                _busyDialog = null;
                return;
            }
            else
            {
                if (sender == _helpDialog)
                {
                    Window owner = _helpDialog.Owner;
                    if (owner != null)
                        owner.Activate();
                    
                    _helpDialog = null;
                    return;
                }
            }
            // Pops the stack and makes the next dialog current, or none when the stack is empty.
            _dialogs.Pop();
            IsDialogOpened = _dialogs.Count > 0;
            if (IsDialogOpened)
            {
                _currentDialog = _dialogs.Peek();
            }
            else
            {
                _currentDialog = null;
            }
            // Closing a normal dialog also closes the help window.
            CloseHelpDialog();
            DialogWindow dialog = sender as DialogWindow;
            DialogContext context = dialog.DataContext as DialogContext;
            // Copies the window result into the context, so DialogClosed listeners can read it.
            context.DialogResult = dialog.DialogWindowResult;
            DialogEventArgs args = new DialogEventArgs(context);                    
            OnDialogClosed(args);
        }

        /// <summary>
        /// Copies the result into the context before the handlers run, and passes their Cancel
        /// choice back so a listener can keep the window open.
        /// </summary>
        private void Dialog_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            DialogWindow dialog = sender as DialogWindow;
            DialogContext context = dialog.DataContext as DialogContext;
            context.DialogResult = dialog.DialogWindowResult;
            DialogClosingEventArgs args = new DialogClosingEventArgs(context);
            OnDialogClosing(args);
            e.Cancel = args.Cancel;
        }

        /// <summary>
        /// Raises MessageBoxOpened with the box's text, caption and icon once the message window
        /// has opened.
        /// </summary>
        private void dialog_DialogOpened(object sender, RoutedEventArgs e)
        {
            MessageDialog dialog = sender as MessageDialog;
            MessageBoxEventArgs args = new MessageBoxEventArgs(dialog.Content.ToString(),dialog.Title, dialog.MessageBoxImage);
          OnMessageBoxOpened(args);            
        }
    }
}
