using System.Windows.Controls;

namespace Valvabex.Portal.UI.Views
{
    public partial class PortalConsumablesReportView : UserControl
    {
        /// <summary>
        /// The consumables report: date filter, run, and the report shown by the report viewer.
        /// </summary>
        public PortalConsumablesReportView()
        {
            InitializeComponent();
        }
    }
}
