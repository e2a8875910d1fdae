namespace StorageBrowser
{
    using System.Windows;
    using System.Windows.Controls;

    /// <summary>
    /// Interaction logic for StoredItemView.xaml
    /// </summary>
    public partial class StoredItemView : UserControl
    {
        /// <summary>
        /// Only loads the XAML layout; no other logic lives here.
        /// </summary>
        public StoredItemView()
        {
            InitializeComponent();
        }
    }
}
