/*
 * Hosts a portal view model as a navigable page. The page takes its title and help key from the
 * hosted content, passes activation state to it, and lets it veto leaving the page.
 */
using Valvabex.Instruments.Ares.Services;
using Valvabex.UI.ViewModels.Dialogs;
using Valvabex.UI.ViewModels;

namespace Valvabex.Instruments.Ares.ViewModels
{
    public class AresPortalViewModel : AresViewModelBase
    {
        public AresPortalViewModel(IViewModelsNavigation navigationController, IDialogService dialogService, ManagersHelper managers, Valvabex.Portal.UI.ViewModels.PortalViewModelBase content)
            : base(navigationController, dialogService, managers)
        {
            // The title is read once here, so later changes to the content's title do not reach
            // this page.
            this.Title = content.Title;
            Portal = content;
            //navigate to help page corresponding to type of instrument
            HelpParameter = content.GetType().Name;
        }

        public Valvabex.Portal.UI.ViewModels.PortalViewModelBase Portal { get; set; }

        protected override void OnActivated()
        {
            Portal.IsActive = true;
            base.OnActivated();
        }

        protected override void OnDeactivated()
        {
            Portal.IsActive = false;
            base.OnDeactivated();
        }

        /// <summary>
        /// The hosted screen may keep the page open (unsaved report template changes).
        /// </summary>
        public override bool CanDeactivate(NavigationCommandParameter parameter)
        {
            // Short-circuits: when the hosted portal refuses, the base check is not evaluated.
            return Portal.CanDeactivate(parameter) && base.CanDeactivate(parameter);
        }

    }
}
