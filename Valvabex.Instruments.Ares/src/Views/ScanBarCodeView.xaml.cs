/*
 * Code-behind for the bar code scanning control; it only loads its XAML.
 */
using System.Windows.Controls;

namespace Valvabex.Instruments.Ares.Views
{
    public partial class ScanBarCodeView : UserControl
    {
        public ScanBarCodeView()
        {
            InitializeComponent();
        }
    }
}
