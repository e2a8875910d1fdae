/*
 * Code-behind for the export settings control; it only loads its XAML.
 */
using System.Windows.Controls;

namespace Valvabex.Instruments.Ares.Views
{
    public partial class ExportSettingsView : UserControl
    {
        public ExportSettingsView()
        {
            InitializeComponent();
        }
    }
}
