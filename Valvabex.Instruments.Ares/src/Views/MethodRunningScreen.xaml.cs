/*
 * Code-behind for the method running control; it only loads its XAML.
 */
using System.Windows.Controls;

namespace Valvabex.Instruments.Ares.Views
{
    public partial class MethodRunningScreen : UserControl
    {
        public MethodRunningScreen()
        {
            InitializeComponent();
        }
    }
}
