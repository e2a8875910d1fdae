/*
 * Dialog that lists storage volumes and returns the one the user clicks. The constructor connects
 * a client to fetch volume names, sorts them, puts a "Default" entry first and disconnects. Each
 * volume button's content is its name.
 */
namespace StorageBrowser
{
    using System.Collections.Generic;
    using System.Linq;
    using System.Windows;
    using System.Windows.Controls;
    using Valvabex.StorageManager;

    /// <summary>
    /// Interaction logic for VolumeSelectionView.xaml
    /// </summary>
    public partial class VolumeSelectionView : Window
    {
        public VolumeSelectionView()
        {
            InitializeComponent();

            // Binds the window to itself so the markup can reach Volumes and Volume.
            DataContext = this;

            Volumes = new List<string>();

            Initialize();
        }

        private void Initialize()
        {
            var client = new Client();

            try
            {
                client.GetInfo(out var info);

                Volumes = info.Volumes.OrderBy(v => v).ToList();
                // Inserted after sorting so it stays first.
                Volumes.Insert(0, "Default");
            }
            finally
            {
                // Disconnects even when GetInfo throws; the exception still propagates out of the
                // constructor.
                client.Disconnect();
            }
        }

        public List<string> Volumes { get; set; }

        public string Volume { get; set; }
        
        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = false;

            Close();
        }

        private void btnVolume_Click(object sender, RoutedEventArgs e)
        {
            var volume = (string)((Button)sender).Content;

            // Choosing "Default" leaves Volume unchanged, yet DialogResult is still true.
            if (volume != "Default")
            {
                Volume = volume;
            }

            DialogResult = true;

            Close();
        }
    }
}
