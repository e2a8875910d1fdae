/*
 * Code-behind for the setup control; it only loads its XAML.
 */
using System.Windows.Controls;

namespace Valvabex.Instruments.Ares.Views
{
    public partial class SetupView : UserControl
    {
        public SetupView()
        {
            InitializeComponent();
        }
    }
}
