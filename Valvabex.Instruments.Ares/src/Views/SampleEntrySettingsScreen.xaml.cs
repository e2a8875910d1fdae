/*
 * Code-behind for the sample entry settings control, which loads its XAML and declares a Checked
 * handler for the cartridge button.
 */
using System.Windows;
using System.Windows.Controls;

namespace Valvabex.Instruments.Ares.Views
{
    public partial class SampleEntrySettingsScreen : UserControl
    {
        public SampleEntrySettingsScreen()
        {
            InitializeComponent();
        }

        private void btnCartridge_Checked(object sender, RoutedEventArgs e)
        {
            
        }
    }
}
