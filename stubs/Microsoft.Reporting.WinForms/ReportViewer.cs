// Stands in for Microsoft.Reporting.WinForms (the ReportViewer control, a report renderer): a plain
// stand-in with the members Valvabex.Portal.UI calls. The report definition is kept as given; the
// bound tables are "rendered" as plain text (each data source's name, then its column names and
// rows, tab-separated), one page per data source. Zoom, display mode and page settings are stored.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Data;
using System.Drawing.Printing;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows.Forms;

namespace Microsoft.Reporting.WinForms
{
	public enum DisplayMode { Normal, PrintLayout }

	public enum ZoomMode { Percent, PageWidth, FullPage }

	public enum PageCountMode { Estimate, Actual }

	public class Warning
	{
		public string Message { get; set; }
	}

	public class ReportDataSource
	{
		public ReportDataSource(string name, object value)
		{
			Name = name;
			Value = value;
		}

		public string Name { get; set; }
		public object Value { get; set; }
	}

	public class LocalReport
	{
		public string ReportDefinition { get; private set; }

		public Collection<ReportDataSource> DataSources { get; } = new Collection<ReportDataSource>();

		public void LoadReportDefinition(Stream stream)
		{
			ReportDefinition = new StreamReader(stream).ReadToEnd();
		}

		internal IEnumerable<string> Pages()
		{
			foreach (var source in DataSources)
			{
				var text = new StringBuilder(source.Name).AppendLine();
				if (source.Value is DataTable table)
				{
					text.AppendLine(string.Join("\t", table.Columns.Cast<DataColumn>().Select(c => c.ColumnName)));
					foreach (DataRow row in table.Rows)
					{
						text.AppendLine(string.Join("\t", row.ItemArray));
					}
				}
				yield return text.ToString();
			}
		}

		public byte[] Render(string format, string deviceInfo, out string mimeType, out string encoding, out string fileNameExtension, out string[] streams, out Warning[] warnings)
		{
			mimeType = "text/plain";
			encoding = Encoding.UTF8.WebName;
			fileNameExtension = format == "Pdf" ? "pdf" : "xls";
			streams = new string[0];
			warnings = new Warning[0];
			// Whatever the format, the bytes are the plain-text pages in UTF-8 and the MIME type
			// is text/plain, whereas the real LocalReport.Render returns the report rendered in
			// the requested format, such as a PDF file.
			return Encoding.UTF8.GetBytes(string.Concat(Pages()));
		}
	}

	public class ZoomChangeEventArgs : EventArgs
	{
		public ZoomChangeEventArgs(ZoomMode zoomMode, int zoomPercent)
		{
			ZoomMode = zoomMode;
			ZoomPercent = zoomPercent;
		}

		public ZoomMode ZoomMode { get; }
		public int ZoomPercent { get; }
	}

	public class RenderingCompleteEventArgs : EventArgs
	{
	}

	public delegate void ZoomChangedEventHandler(object sender, ZoomChangeEventArgs e);

	public delegate void RenderingCompleteEventHandler(object sender, RenderingCompleteEventArgs e);

	public class ReportViewer : UserControl
	{
		private ZoomMode m_zoomMode = ZoomMode.Percent;
		private int m_zoomPercent = 100;
		private PageSettings m_pageSettings = new PageSettings();
		private string m_findText;
		private int m_findPage;

		public event ZoomChangedEventHandler ZoomChange;
		public event RenderingCompleteEventHandler RenderingComplete;

		public LocalReport LocalReport { get; } = new LocalReport();
		public DisplayMode DisplayMode { get; private set; }
		public PageCountMode PageCountMode { get; set; }
		public int CurrentPage { get; set; } = 1;

		public ZoomMode ZoomMode
		{
			get { return m_zoomMode; }
			set { m_zoomMode = value; ZoomChange?.Invoke(this, new ZoomChangeEventArgs(m_zoomMode, m_zoomPercent)); }
		}

		public int ZoomPercent
		{
			get { return m_zoomPercent; }
			set { m_zoomPercent = value; ZoomChange?.Invoke(this, new ZoomChangeEventArgs(m_zoomMode, m_zoomPercent)); }
		}

		public void SetDisplayMode(DisplayMode mode)
		{
			DisplayMode = mode;
			RefreshReport();
		}

		public void RefreshReport()
		{
			// Raises RenderingComplete at once on the calling thread without drawing anything,
			// whereas the real control processes the report in the background and raises it when
			// done.
			RenderingComplete?.Invoke(this, new RenderingCompleteEventArgs());
		}

		public int GetTotalPages() => LocalReport.Pages().Count();

		public PageSettings GetPageSettings() => m_pageSettings;

		public void SetPageSettings(PageSettings pageSettings) => m_pageSettings = pageSettings;

		public DialogResult PageSetupDialog()
		{
			using (var dialog = new PageSetupDialog { PageSettings = m_pageSettings })
			{
				return dialog.ShowDialog();
			}
		}

		public DialogResult PrintDialog()
		{
			using (var dialog = new PrintDialog())
			{
				// Only shows the dialog and returns its result, whereas the real PrintDialog also
				// prints the report when the user confirms.
				return dialog.ShowDialog();
			}
		}

		/// <summary>The first page from startPage on whose text holds the search text, else 0.</summary>
		public int Find(string searchString, int startPage)
		{
			m_findText = searchString;
			m_findPage = LocalReport.Pages().Select((text, i) => new { text, page = i + 1 })
				.FirstOrDefault(p => p.page >= startPage && p.text.IndexOf(searchString, StringComparison.OrdinalIgnoreCase) >= 0)?.page ?? 0;
			if (m_findPage != 0)
			{
				CurrentPage = m_findPage;
			}
			return m_findPage;
		}

		public int FindNext()
		{
			if (m_findText == null)
			{
				throw new InvalidOperationException("There is no search operation in progress.");
			}
			return Find(m_findText, m_findPage + 1);
		}
	}
}
