using System.Windows.Controls;

namespace Valvabex.Portal.UI.Views
{
    public partial class NewAssayView : UserControl
    {
        /// <summary>
        /// The new assay dialog's fields.
        /// </summary>
        public NewAssayView()
        {
            InitializeComponent();
        }
    }
}
