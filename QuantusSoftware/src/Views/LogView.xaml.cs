using System.Windows.Controls;
using USBPortLib;

namespace Valvabex.Instruments.DataLogger.Views
{

    /// <summary>
    /// Interaction logic for LogView.xaml
    /// </summary>
    public partial class LogView : UserControl
    {
        /// <summary>
        /// Only loads the XAML; rows and auto-scroll come from SelfScrollDataGrid.
        /// </summary>
        public LogView()
        {
            this.InitializeComponent();
        }
    }
}
