/*
 * A save-as dialog model that holds an editable label and name, and enables its action only when
 * the name is not blank. The generic subclass runs the base action first. It then looks up an
 * object of type T with that name in the instrument's storage. If one exists, it sets IsCanceled
 * and shows a warning. OnDialogClosing reads IsCanceled to cancel the close and then clears it, so
 * each duplicate-name hit blocks one close attempt.
 */
using Valvabex.Generics;
using Valvabex.UI.ViewModels.Dialogs;
using System.Windows;

namespace Valvabex.UI.ViewModels.Common
{
    public class SaveAsViewModel : NavigationDialogViewModelBase
    {
        string _label;
        string _name;

        public SaveAsViewModel(IViewModelsNavigation navigationController, IDialogService dialogService, InstrumentViewModel.InstrumentViewModel instrument, string label, string name) : base(navigationController, dialogService)
        {
            _label = label;
            _name = name;
            Instrument = instrument;
        }

        protected override void OnDialogClosing(DialogClosingEventArgs e)
        {
            base.OnDialogClosing(e);
            // The flag is cleared right after use, so the next close goes through unless
            // ExecuteAction sets it again.
            e.Cancel = IsCanceled;
            IsCanceled = false;
        }
        public override bool CanExecuteAction(object parameter)
        {
                // Null, empty and whitespace-only names disable the action. Whether the name is
                // already taken is checked only in the generic ExecuteAction.
                return !string.IsNullOrWhiteSpace(Name);
        }
        protected bool IsCanceled { get; set; }
        public InstrumentViewModel.InstrumentViewModel Instrument { get; set; }
        public string Label { get { return _label; }
            set
            {
                if (_label != value)
                {
                    _label = value;
                    OnPropertyChanged("Label");
                }
            }
        }
        public string Name { get { return _name; }
            set
            {
                if (_name != value)
                {
                    _name = value;
                    OnPropertyChanged("Name");
                }
            }
        }
        protected bool Exists<T>(string name) where T : INameable
        {
            try
            {
                // Any exception here counts as "not found" and returns false, including a null
                // Instrument or Connection. A failed lookup therefore lets the save go ahead.
                return Instrument.Connection.StorageHelper.RetrieveObjectByName<T>(name) != null;
            }
            catch
            {
            }
            return false;
        }
    }

    public class SaveAsViewModel<T> : SaveAsViewModel where T : INameable
    {
        string warningMessage;
        public SaveAsViewModel(IViewModelsNavigation navigationController, IDialogService dialogService, InstrumentViewModel.InstrumentViewModel instrument, string label, string name) : base(navigationController, dialogService, instrument, label, name)
        {
            Title = "Save";
            // This default text can be replaced through the WarningMessage property before the
            // dialog is shown.
            WarningMessage = "Cannot overwrite existing object. Please enter a new name";
        }
        public string WarningMessage
        {
            get { return warningMessage; }
            set
            {
                if (warningMessage != value)
                {
                    warningMessage = value;
                    OnPropertyChanged("WarningMessage");
                }
            }
        }
        public override void ExecuteAction(object parameter)
        {
            base.ExecuteAction(parameter);
            // The check uses Name as it stands after the base action. For example, saving "Run1"
            // when an object named "Run1" exists sets IsCanceled, so the dialog stays open for a
            // new name.
            if (Exists<T>(Name))
            {
                IsCanceled = true;
                DialogService.ShowMessageBox(WarningMessage, Title, MessageBoxButton.OK, MessageBoxImage.Warning, this);
            }
        }
    }
}
