using System;
using System.Windows.Controls;
using Valvabex.Portal.UI.ViewModels;

namespace Valvabex.Portal.UI.Views
{
    public partial class PortalReportView : UserControl
    {
        /// <summary>
        /// The sample report of a template: date and sample ID filters, run, and the report shown
        /// by the report viewer.
        /// </summary>
        public PortalReportView()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Typed sample IDs are separated by commas or spaces.
        /// </summary>
        private void OnSampleIDsChanged(object sender, TextChangedEventArgs e)
        {
            ((PortalReportViewModel)DataContext).SampleIDList = ((TextBox)sender).Text.Split(new[] { ',', ' ' }, StringSplitOptions.RemoveEmptyEntries);
        }
    }
}
