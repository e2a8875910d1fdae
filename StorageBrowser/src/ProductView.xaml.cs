/*
 * Code-behind for the product view, whose copy button copies the bound product's properties to the
 * clipboard.
 */
namespace StorageBrowser
{
    using System.Windows;
    using System.Windows.Controls;

    /// <summary>
    /// Interaction logic for ProductView.xaml
    /// </summary>
    public partial class ProductView : UserControl
    {
        public ProductView()
        {
            InitializeComponent();
        }

        private void btnCopy_Click(object sender, RoutedEventArgs e)
        {
            // Assumes the data context is a ProductViewModel; any other context leaves vm null and
            // the call throws.
            var vm = DataContext as ProductViewModel;

            vm.CopyToClipboard();
        }
    }
}
