/*
 * Code-behind for the tools screen control; it only loads its XAML.
 */
using System.Windows;
using System.Windows.Controls;

namespace Valvabex.Instruments.Ares.Views
{
    public partial class ToolsScreen : UserControl
    {
        public ToolsScreen()
        {
            InitializeComponent();
        }
    }
}
