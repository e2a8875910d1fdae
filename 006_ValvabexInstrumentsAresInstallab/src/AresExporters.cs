/*
 * Lists the three default result exporters (TSV, Excel and PDF), each tied to its exporter type's
 * full name. A new array is built on every read.
 */
using Valvabex.Results;
using Valvabex.Results.Backing;

namespace Valvabex.Instruments.Ares.Installables
{
	public static class AresExporters
	{
		public static System.Collections.Generic.IEnumerable<ExporterMetadata> DefaultExporters
		{
			get
			{
				return new[]
				{
					new ExporterMetadata("Tsv",typeof(AresTsvExporter).FullName, "TSV",".txt"),
					new ExporterMetadata("Excel",typeof(AresExcelExporter).FullName, "Excel",".xlsx"),
					new ExporterMetadata("Pdf",typeof(AresPdfExporter).FullName, "Pdf",".pdf"),
				};
			}
		}
	}
}
