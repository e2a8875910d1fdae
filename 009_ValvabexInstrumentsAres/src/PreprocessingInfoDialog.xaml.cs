using Valvabex.Instruments.Ares.ViewModels;
using Valvabex.UI.Controls.ValvabexDialogs;

namespace Valvabex.Instruments.Ares
{
    /// <summary>
    /// Interaction logic for PreprocessingInfoDialog.xaml
    /// </summary>
    public partial class PreprocessingInfoDialog : ValvabexDialogWindow
    {
        /// <summary>
        /// Window shell only; the data context is expected to be a PreprocessingInfoViewModel that
        /// does all loading and validation.
        /// </summary>
        public PreprocessingInfoDialog()
            : base()
        {
            InitializeComponent();
        }  
    }
}
