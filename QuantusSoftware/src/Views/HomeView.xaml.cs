using System.Windows.Controls;

namespace Valvabex.Instruments.DataLogger.Views
{

    /// <summary>
    /// Interaction logic for HomeView.xaml
    /// </summary>
    public partial class HomeView : UserControl
    {
        /// <summary>
        /// Only loads the XAML, which declares an empty Grid.
        /// </summary>
        public HomeView()
        {
            this.InitializeComponent();
        }
    }
}
