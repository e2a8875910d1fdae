/*
 * Code-behind for the admin tools control; it only loads its XAML.
 */
using System.Windows;
using System.Windows.Controls;

namespace Valvabex.Instruments.Ares.Views
{
    public partial class AdminToolsView : UserControl
    {
        public AdminToolsView()
        {
            InitializeComponent();
        }
    }
}
