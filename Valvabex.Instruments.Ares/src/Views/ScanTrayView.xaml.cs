/*
 * On first load, clears IsDefault on the hosting window's first default button and moves focus to
 * the barcode box.
 */
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Valvabex.UI.Controls;

namespace Valvabex.Instruments.Ares.Views
{
    /// <summary>
    /// Interaction logic for ScanTrayView.xaml
    /// </summary>
    public partial class ScanTrayView : UserControl
    {
        public ScanTrayView()
        {
            InitializeComponent();

            Loaded += ScanTrayView_Loaded;
        }

        private void ScanTrayView_Loaded(object sender, RoutedEventArgs e)
        {
            // Unsubscribing means this runs only once, even if the control is loaded again.
            Loaded -= ScanTrayView_Loaded;

            var defaultButton = this.GetVisualParent<Window>().GetChildren(b => b is Button, true).Cast<Button>().FirstOrDefault(b => b.IsDefault);
            if (defaultButton != null)
            {
                // A WPF default button is activated by Enter, and clearing IsDefault stops that.
                defaultButton.IsDefault = false;
            }

            barcode.Focus();
        }
    }
}
