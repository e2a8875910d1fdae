/*
 * Code-behind for the duration view; its constructor only loads the compiled XAML.
 */
using System.Windows.Controls;

namespace Valvabex.UI.Common.Views
{
    public partial class DurationView : UserControl
    {
        public DurationView()
        {
            InitializeComponent();
        }
    }
}
