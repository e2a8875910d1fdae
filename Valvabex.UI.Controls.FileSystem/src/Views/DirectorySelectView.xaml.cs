using System.Windows;
using System.Windows.Controls;

namespace Valvabex.UI.Views {
    /// <summary>
    /// Interaction logic for DirectorySelectView.xaml
    /// </summary>
    public partial class DirectorySelectView : UserControl {
        public DirectorySelectView() {
            InitializeComponent();
        }
    }
}
