/*
 * Code-behind for the protocol run reports control; it only loads its XAML.
 */
using System.Windows.Controls;

namespace Valvabex.Instruments.Ares.Views
{
    public partial class ProtocolRunReportsView : UserControl
    {
        public ProtocolRunReportsView()
        {
            InitializeComponent();
        }
    }
}
