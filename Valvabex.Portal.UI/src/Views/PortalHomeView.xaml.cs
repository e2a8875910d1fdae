using System.Windows.Controls;

namespace Valvabex.Portal.UI.Views
{
    public partial class PortalHomeView : UserControl
    {
        /// <summary>
        /// The Portal main menu's title; the Portal screens open from the Tools page.
        /// </summary>
        public PortalHomeView()
        {
            InitializeComponent();
        }
    }
}
