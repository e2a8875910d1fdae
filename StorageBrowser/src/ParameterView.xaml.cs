namespace StorageBrowser
{
    using System.Windows.Controls;

    /// <summary>
    /// Interaction logic for ParametertView.xaml
    /// </summary>
    public partial class ParameterView : UserControl
    {
        /// <summary>
        /// Only loads the XAML layout; no other logic lives here.
        /// </summary>
        public ParameterView()
        {
            InitializeComponent();
        }
    }
}
