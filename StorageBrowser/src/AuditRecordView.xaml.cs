namespace StorageBrowser
{
    using System.Windows.Controls;

    /// <summary>
    /// Interaction logic for AuditRecordView.xaml
    /// </summary>
    public partial class AuditRecordView : UserControl
    {
        /// <summary>
        /// Only loads the XAML layout; no other logic lives here.
        /// </summary>
        public AuditRecordView()
        {
            InitializeComponent();
        }
    }
}
