/*
 * Base for settings dialogs that show Save and Cancel buttons, with hooks that subclasses
 * override: Load fills the dialog when it is built, HasErrors gates the Save button, and Save
 * writes the values back just before the base action runs.
 */
namespace Valvabex.Instruments.Ares.ViewModels
{
    using Valvabex.Instruments.Ares.Services;
    using Valvabex.UI.ViewModels;
    using Valvabex.UI.ViewModels.Dialogs;

    public class AresSettingsDialogViewModelBase : AresDialogViewModelBase, ISettings
    {
        public AresSettingsDialogViewModelBase(IViewModelsNavigation navigationController, IDialogService dialogService, ManagersHelper managers)
            : base(navigationController, dialogService, managers)
        {
            // Load is called from the base constructor, so an override runs before the derived
            // class's own constructor body has executed.
            Load();

            ActionCommandContent = Properties.Resources.SaveButtonText;
            CancelCommandContent = Properties.Resources.CancelButtonText;
        }
        public override bool CanExecuteAction(object parameter)
        {
            // Save stays disabled while any override of HasErrors reports a problem.
            return HasErrors() == false;
        }

        public override void ExecuteAction(object parameter)
        {
            // Save runs before the base action.
            Save();
            base.ExecuteAction(parameter);
        }



        public virtual void Save()
        {
        }

        public virtual void Load()
        {
        }

        public virtual bool HasErrors()
        {
            return false;
        }
    }
}
