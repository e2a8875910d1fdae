/*
 * Code-behind for the help/about control; it only loads its XAML markup.
 */
using System.Windows.Controls;

namespace Valvabex.Instruments.Ares.Views
{
    public partial class HelpAboutScreen : UserControl
    {
        public HelpAboutScreen()
        {
            InitializeComponent();
        }
    }
}
