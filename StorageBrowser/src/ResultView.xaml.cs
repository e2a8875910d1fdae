namespace StorageBrowser
{
    using System.Windows.Controls;

    /// <summary>
    /// Interaction logic for ResultView.xaml
    /// </summary>
    public partial class ResultView : UserControl
    {
        /// <summary>
        /// Only loads the XAML layout; no other logic lives here.
        /// </summary>
        public ResultView()
        {
            InitializeComponent();
        }
    }
}
