using System.Windows.Controls;

namespace Valvabex.UI.Common.Views
{
	/// <summary>
	/// Interaction logic for RTFHelpView.xaml
	/// </summary>
	public partial class RTFHelpView : UserControl
	{
		/// <summary>
		/// Hosts a DocumentTextBox that displays a rich-text help document.
		/// </summary>
		public RTFHelpView()
		{
			InitializeComponent();
		}
	}
}
