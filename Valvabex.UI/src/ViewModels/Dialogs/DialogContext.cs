namespace Valvabex.UI.ViewModels.Dialogs
{
    using System;

    /// <summary>
    /// This class provides a context for all dialogs
    /// </summary>
    public class DialogContext : ViewModelBase
    {
        /// <summary>
        /// Backing fields for the bindable properties below; each setter raises PropertyChanged
        /// only when the value differs.
        /// </summary>
        string _dialogTitle;
        object _dialogDataContext;
        /// <summary>
        /// Null means the dialog has no result yet, as opposed to an explicit true or false.
        /// </summary>
        bool? _dialogResult;
        ViewModelBase _owner;

        /// <summary>
        /// Gets or sets the title of a dialog
        /// </summary>
        /// <value>The dialog title.</value>
        public string DialogTitle
        {
            get { return _dialogTitle; }

            set
            {
                // String inequality compares contents, so setting the same text again raises no
                // notification.
                if (_dialogTitle != value)
                {
                    _dialogTitle = value;
                    OnPropertyChanged("DialogTitle");
                }
            }
        }

        /// <summary>
        /// Gets or sets the dialog data context. It could be the actual dialog, or the 
        /// view model object of the actual dialog.
        /// </summary>
        /// <value>The dialog data context.</value>
        public object DialogDataContext
        {
            get { return _dialogDataContext; }

            set
            {
                // Reference comparison on object, so a distinct but equal context instance still
                // notifies.
                if (_dialogDataContext != value)
                {
                    _dialogDataContext = value;
                    OnPropertyChanged("DialogDataContext");
                }
            }
        }

        /// <summary>
        /// Gets or sets the result of a dialog box (True, False or Undefined (Nullable))
        /// </summary>
        /// <value>The dialog result.</value>
        public bool? DialogResult
        {
            get { return _dialogResult; }

            set
            {
                // Lifted nullable comparison: a change between null and false counts as a change
                // and notifies.
                if (_dialogResult != value)
                {
                    _dialogResult = value;
                    OnPropertyChanged("DialogResult");
                }
            }
        }

        /// <summary>
        /// Gets or sets the owner of the dialog.
        /// </summary>
        /// <value>The owner of the dialog.</value>
        public ViewModelBase Owner
        {
            get { return _owner; }

            set 
            {
                if (_owner != value)
                {
                    _owner = value;
                    OnPropertyChanged("Owner");
                }
            }
        }
    }

    /// <summary>
    /// This class is a generic event arguments class for any dialogs. Usually it executes only when a dialog opens.
    /// </summary>
    public class DialogEventArgs:EventArgs
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="DialogEventArgs"/> class based on the dialog context.
        /// </summary>
        /// <param name="dialogContext">The dialog context.</param>
        public DialogEventArgs(DialogContext dialogContext)
        {
            // Stored as given; a null context is not rejected here.
            this.DialogContext = dialogContext;
        }

        /// <summary>
        /// Gets the dialog context.
        /// </summary>
        /// <value>The dialog context.</value>
        public DialogContext DialogContext { get; protected set; }
    }

    /// <summary>
    /// Raised before a dialog closes so handlers can veto it through Cancel.
    /// </summary>
    public class DialogClosingEventArgs : DialogEventArgs
    {
        public DialogClosingEventArgs(DialogContext dialogContext) : base(dialogContext)
        {
        }

        /// <summary>
        /// Starts false; a handler sets it to true to ask that the dialog stay open.
        /// </summary>
        public bool Cancel { get; set; }
    }
}
