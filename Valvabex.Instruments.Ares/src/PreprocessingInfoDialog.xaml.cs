/*
 * Code-behind for a dialog window that only builds its XAML-defined content after the base dialog
 * constructor has run.
 */
using Valvabex.Instruments.Ares.ViewModels;

namespace Valvabex.Instruments.Ares
{
    /// <summary>
    /// Interaction logic for PreprocessingInfoDialog.xaml
    /// </summary>
    public partial class PreprocessingInfoDialog : Valvabex.UI.Controls.DialogWindow
    {
        public PreprocessingInfoDialog()
            : base()
        {
            InitializeComponent();
        }  
    }
}
