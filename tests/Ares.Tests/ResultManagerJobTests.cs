using System;
using System.IO;
using Valvabex.ClientCore;
using Valvabex.Instruments.Ares;
using Valvabex.Products;
using Valvabex.Results;
using Valvabex.StorageManager.Contracts;
using Xunit;

namespace Ares.Tests
{
    /// <summary>Runs only with the Storage and Result Managers up and the Ares product installed (VALVABEX_SERVICES=1).</summary>
    public sealed class ServicesFactAttribute : FactAttribute
    {
        public ServicesFactAttribute()
        {
            if (Environment.GetEnvironmentVariable("VALVABEX_SERVICES") != "1")
                Skip = "needs the services up and Ares.Admin -install -all done (set VALVABEX_SERVICES=1)";
        }
    }

    public class ResultManagerJobTests
    {
        [ServicesFact]
        public void ExtractionReport_IsExportedThroughTheResultManager()
        {
            // As the instrument app does at the end of a run: the report is stored in the product's volume,
            // then exported by the Result Manager with each installed exporter.
            var report = ExportJobTests.Report();
            var storage = new StorageHelper("AresCSC48");
            storage.StoreObject(report);
            var product = storage.RetrieveObjectByName<Product>("AresCSC48Sim");

            foreach (var name in new[] { "Tsv", "Pdf", "Excel" })
            {
                var exporter = storage.RetrieveObjectByName<ExporterMetadata>(name);
                var data = new ResultHelper().Export(product, exporter.ID, StoredItem.GetTypeID(typeof(ExtractionRunReport)), report.ID, null);
                File.WriteAllBytes(Path.Combine(Path.GetTempPath(), data.Name), data.Data);
                Console.WriteLine("{0}: {1} bytes -> {2}", name, data.Data.Length, Path.Combine(Path.GetTempPath(), data.Name));
                Assert.EndsWith(exporter.FileExtension, data.Name);
            }
        }
    }
}
