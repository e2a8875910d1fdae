using System.Windows.Controls;

namespace Valvabex.Portal.UI.Views
{
    public partial class PortalRunReportView : UserControl
    {
        /// <summary>
        /// Runs, a run's samples, variables and tip counts, a sample's positions.
        /// </summary>
        public PortalRunReportView()
        {
            InitializeComponent();
        }
    }
}
