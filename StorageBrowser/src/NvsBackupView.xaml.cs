namespace StorageBrowser
{
    using System.Windows.Controls;

    /// <summary>
    /// Interaction logic for NvsBackupView.xaml
    /// </summary>
    public partial class NvsBackupView : UserControl
    {
        /// <summary>
        /// Only loads the XAML layout; no other logic lives here.
        /// </summary>
        public NvsBackupView()
        {
            InitializeComponent();
        }
    }
}
