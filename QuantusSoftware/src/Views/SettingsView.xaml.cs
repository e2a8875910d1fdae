namespace Valvabex.Instruments.DataLogger.Views {
    using System.Windows.Controls;

    /// <summary>
    /// Interaction logic for SettingsView.xaml
    /// </summary>
    public partial class SettingsView : UserControl {
        /// <summary>
        /// Code-behind for the settings dialog content.
        /// </summary>
        public SettingsView() {
            this.InitializeComponent();
        }
    }
}
