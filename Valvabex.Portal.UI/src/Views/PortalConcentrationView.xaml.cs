using System.Windows.Controls;

namespace Valvabex.Portal.UI.Views
{
    public partial class PortalConcentrationView : UserControl
    {
        /// <summary>
        /// Assays, their targets, data sets, samples and concentrations; new assay and import.
        /// </summary>
        public PortalConcentrationView()
        {
            InitializeComponent();
        }
    }
}
