// Stands in for SpreadsheetGear's WPF WorkbookView control (Valvabex.Instruments.Ares's run report view): a plain stand-in
// with the members Valvabex.Instruments.Ares calls. It holds the workbook shown and prints itself through the WPF print dialog.
using System.Threading;
using System.Windows.Controls;
using SpreadsheetGear.Printing;

namespace SpreadsheetGear.Windows.Controls
{
	public class WorkbookView : ContentControl
	{
		private readonly object m_lock = new object();

		public IWorkbook ActiveWorkbook { get; set; }

		public void GetLock() => Monitor.Enter(m_lock);

		public void ReleaseLock() => Monitor.Exit(m_lock);

		public void Print(PrintWhat what, bool showDialog)
		{
			var dialog = new PrintDialog();
			if (!showDialog || dialog.ShowDialog() == true)
			{
				dialog.PrintVisual(this, what.ToString());
			}
		}
	}
}
