using System.Windows.Controls;

namespace Valvabex.Portal.UI.Views
{
    public partial class PortalEditSampleReportView : UserControl
    {
        /// <summary>
        /// A sample report template's name, export folder and type, run types and columns; save.
        /// </summary>
        public PortalEditSampleReportView()
        {
            InitializeComponent();
        }
    }
}
