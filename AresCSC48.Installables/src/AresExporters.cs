/*
 * Supplies the fixed list of exporters that the presets package registers as hidden items; each
 * entry pairs two labels with an exporter type's full name and a file extension.
 */
using System.Collections.Generic;

using Valvabex.StorageManager.Contracts;

using Valvabex.Results;

using Valvabex.Generics;

namespace Valvabex.Instruments.Ares.Installables
{
    public static class AresExporters
    {
        public static IEnumerable<ExporterMetadata> DefaultExporters 
        {
            get
            {
                // A new array is built on every read, so no two callers share one list.
                return new ExporterMetadata[] { 
                    new ExporterMetadata("Tsv",   typeof(AresTsvExporter).FullName, "TSV",   ".txt"),
                    new ExporterMetadata("Excel", typeof(AresExcelExporter).FullName, "Excel", ".xlsx"),
                    new ExporterMetadata("Pdf",   typeof(AresPdfExporter).FullName, "Pdf", ".pdf"),
                };

            }
        }
    }
}
