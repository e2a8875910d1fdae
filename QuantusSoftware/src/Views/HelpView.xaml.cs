namespace Valvabex.Instruments.DataLogger.Views {
    using System.Windows.Controls;
    /// <summary>
    /// Interaction logic for HelpView.xaml
    /// </summary>
    public partial class HelpView : UserControl {
        /// <summary>
        /// Code-behind for the About dialog content.
        /// </summary>
        public HelpView() {
            InitializeComponent();
        }
    }
}
