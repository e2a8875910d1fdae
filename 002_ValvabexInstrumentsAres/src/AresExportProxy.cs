/*
 * Turns an export request into a file. It loads the exporter's stored ExporterMetadata and the
 * stored item through a StorageHelper scoped to the product's class name. It then builds the
 * matching exporter with AresExporter.Create and sends the item to the extraction-run or
 * service-run report method, chosen by the type ID.
 */
namespace Valvabex.Instruments.Ares
{
    using System;
    using Valvabex.ClientCore;
    using Valvabex.Generics;
    using Valvabex.Instruments.Ares.Properties;
    using Valvabex.Results;
    using Valvabex.StorageManager.Contracts;

    /// <summary>
    /// Class AresExportProxy.
    /// Implements the <see cref="ExportProxy" />
    /// </summary>
    /// <seealso cref="ExportProxy" />
    public class AresExportProxy : ExportProxy
    {
        /// <summary>
        /// Exports the specified exporter identifier.
        /// </summary>
        /// <param name="ExporterID">The exporter identifier.</param>
        /// <param name="TypeID">The type identifier.</param>
        /// <param name="ObjectID">The object identifier.</param>
        /// <param name="ExportParameters">The export parameters.</param>
        /// <returns>ExportData.</returns>
        public override ExportData Export(Guid ExporterID, Guid TypeID, Guid ObjectID, ParameterList ExportParameters = null)
        {
            StorageHelper helper = new StorageHelper(this.Product.ClassName);
            ExportData result;
            // Both storage lookups and the exporter creation run before the type check, so they
            // happen even when TypeID turns out to be unsupported.
            var exporterMetadata = helper.RetrieveObject<ExporterMetadata>(ExporterID);
            var data = helper.RetrieveItem(ObjectID);
            var exporter = AresExporter.Create(exporterMetadata);
            // TypeID is compared with the ID derived from each report type, and only these two
            // report types are handled.
            if (StoredItem.GetTypeID(typeof(ExtractionRunReport)) == TypeID)
            {
                var report = data.As<ExtractionRunReport>();
                result = exporter.CreateExtractionRunReportFile(report);
            }
            else if (StoredItem.GetTypeID(typeof(ServiceRunReport)) == TypeID)
            {
                var report = data.As<ServiceRunReport>();
                result = exporter.CreateServiceRunReportFile(report);
            }
            else
            {
                // Any other type ID ends here with a localized message.
                throw new InvalidOperationException(ResourcesAresCommon.AresExportProxyException);
            }

            return result;
        }
    }
}
