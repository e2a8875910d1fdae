using System.Windows.Controls;

namespace Valvabex.Portal.UI.Views
{
    public partial class PortalSampleReportTemplatesView : UserControl
    {
        /// <summary>
        /// The sample report templates: new, edit, proceed to the report, delete.
        /// </summary>
        public PortalSampleReportTemplatesView()
        {
            InitializeComponent();
        }
    }
}
