/*
 * Gives the SpreadsheetGear workbook control to any ProtocolRunReportViewModel that becomes the
 * DataContext, and prints the active sheet when the print button is clicked.
 */
using System.Windows;
using System.Windows.Controls;
using Valvabex.Instruments.Ares.ViewModels;

namespace Valvabex.Instruments.Ares.Views
{
    public partial class ProtocolRunReportView : UserControl
    {
        public ProtocolRunReportView()
        {
            InitializeComponent();

            // Handling DataContextChanged means a view model assigned after construction still
            // receives the workbook control.
            this.DataContextChanged += ProtocolRunReportView_DataContextChanged;
        }

        private void ProtocolRunReportView_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            var vm = e.NewValue as ProtocolRunReportViewModel;
            if (vm != null)
            {
                vm.WorkbookView = workbookView;
            }
        }

        private void btnPrint_Click(object sender, RoutedEventArgs e)
        {
            // The workbook view's lock is held while printing, and finally releases it even if
            // Print throws.
            workbookView.GetLock();
            try
            {
                workbookView.Print(SpreadsheetGear.Printing.PrintWhat.ActiveSheet, true);
            }
            finally
            {
                workbookView.ReleaseLock();
            }
        }
    }
}
