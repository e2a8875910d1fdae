/*
 * Serves the main menu screen. The constructor sets the title from TitleName and records once, at
 * construction, whether the current account is in the Service role. The model also carries a
 * change-notifying font size for the home page image buttons.
 */
using Valvabex.Security.Accounts;
using Valvabex.UI.ViewModels;
using Valvabex.UI.ViewModels.Dialogs;
using System.Windows;
using System.Xml.XPath;
using System.Xml.Xsl;

namespace Valvabex.Portal.UI.ViewModels
{
    public class PortalHomeViewModel : PortalViewModelBase
    {
        private double m_homePageImageButtonFontSize = 28.0;
        
        public PortalHomeViewModel(IViewModelsNavigation navigationController, IDialogService dialogService)
            : base(navigationController, dialogService)
        {
            Title = $"{TitleName} MAIN MENU";
            IsServiceUser = AccountManager.IsInRole(ValvabexRoles.Service);
        }

        public bool IsServiceUser { get; set; }

        public double HomePageImageButtonFontSize
        {
            set
            {
                // Notifies only when the size actually changes; the default is 28.0.
                if (m_homePageImageButtonFontSize != value)
                {
                    m_homePageImageButtonFontSize = value;
                    OnPropertyChanged("HomePageImageButtonFontSize");
                }
            }

            get
            {
                return m_homePageImageButtonFontSize;
            }
        }

    }


}
