/*
 * Code-behind for the help view; its constructor only loads the compiled XAML.
 */
using System.Windows.Controls;

namespace Valvabex.UI.Common.Views
{
	public partial class HelpView : UserControl
	{
        public HelpView()
        {
            this.InitializeComponent();
        }
    }
}
