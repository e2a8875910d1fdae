/*
 * Extends the string-typed navigation parameter base so a navigation can also carry a sample
 * report template view model.
 */
using System.Windows;
using System.Windows.Controls;
using Valvabex.Portal.UI.ViewModels;
using Valvabex.UI.ViewModels;

namespace Valvabex.Portal.UI
{
    public class PortalNavigationParameterBase : Valvabex.UI.ViewModels.NavigationParameterBase<string>
    {
        public PortalNavigationParameterBase(): base()
        {
        }

        public PortalNavigationParameterBase(NavigationType navigationType)
            : base(navigationType)
        {
        }

        /// <summary>
        /// Omitting the navigation type passes Series and Forward combined.
        /// </summary>
        public PortalNavigationParameterBase(string view, NavigationType navigationType = NavigationType.Series | NavigationType.Forward)
            : base(view, navigationType)
        {
        }

        /// <summary>
        /// No constructor assigns this, so it stays null until set.
        /// </summary>
        public SampleReportTemplateViewModel SampleReportTemplate
        {
            get;
            set;
        }
    }
}
