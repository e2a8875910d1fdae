/*
 * Code-behind for the check list view; its constructor only loads the compiled XAML.
 */
using System.Windows.Controls;


namespace Valvabex.UI.Common.Views
{
    public partial class CheckListView : UserControl
    {
        public CheckListView()
        {
            InitializeComponent();
        }
    }
}
