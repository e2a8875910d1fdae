namespace StorageBrowser
{
    using System.Windows.Controls;

    /// <summary>
    /// Interaction logic for ProtocolView.xaml
    /// </summary>
    public partial class ProtocolView : UserControl
    {
        /// <summary>
        /// Only loads the XAML layout; no other logic lives here.
        /// </summary>
        public ProtocolView()
        {
            InitializeComponent();
        }
    }
}
