using System.Windows.Controls;

namespace Valvabex.UI.Common.Views
{
    /// <summary>
    /// Interaction logic for VideoHelpView.xaml
    /// </summary>
    public partial class VideoHelpView : UserControl
	{
		/// <summary>
		/// Hosts a video element together with a toggle button.
		/// </summary>
		public VideoHelpView()
		{
			InitializeComponent();
		}
	}
}
