using System.Windows;
using System.Windows.Controls;
using Microsoft.Win32;

namespace StorageBrowser
{
	/// <summary>
	/// Interaction logic for ItemView.xaml
	/// </summary>
	public partial class ItemView : UserControl
	{
		/// <summary>
		/// The control has no logic beyond loading its XAML.
		/// </summary>
		public ItemView()
		{
			InitializeComponent();
		}
	}
}
