using System;
using System.IO;
using System.Text;
using Valvabex.ClientCore;
using Valvabex.Generics;
using Valvabex.Instruments.Ares;
using Valvabex.Instruments.Ares.Installables;
using Valvabex.Products;
using Valvabex.Results;
using Valvabex.StorageManager.Contracts;
using Xunit;

namespace Ares.Tests
{
    [Collection("Hosts")]
    public class ResultManagerJobTests
    {
        [Fact]
        public void ExtractionReport_IsExportedThroughTheResultManager()
        {
            // As Ares.Admin -install -all does: the presets package (product, simulator, exporters) into the AresCSC48 volume.
            // Its product's DefaultPathBins is the folder of AresCSC48.Common, i.e. this test's bin (no shadow copy).
            var presets = new AresPresetsPackage();
            presets.Create();
            new Deployment(new ParameterList(), presets).Install(true);

            // As the instrument app does at the end of a run: the report is stored in the product's volume,
            // then exported by the Result Manager with each installed exporter.
            var report = ExportJobTests.Report();
            var storage = new StorageHelper("AresCSC48");
            storage.StoreObject(report);
            var product = storage.RetrieveObjectByName<Product>("AresCSC48Sim");

            foreach (var expected in new[] { "Tsv:S-001", "Pdf:%PDF", "Excel:PK" })
            {
                var exporter = storage.RetrieveObjectByName<ExporterMetadata>(expected.Split(':')[0]);
                var data = new ResultHelper().Export(product, exporter.ID, StoredItem.GetTypeID(typeof(ExtractionRunReport)), report.ID, null);
                var file = Path.Combine(Path.GetTempPath(), data.Name);
                File.WriteAllBytes(file, data.Data);
                Assert.Equal("SIM0001_2026-12-13_10-00-00_Blood DNA" + exporter.FileExtension, data.Name);
                Assert.Contains(expected.Split(':')[1], Encoding.UTF8.GetString(File.ReadAllBytes(file)));
                File.Delete(file);
            }
        }
    }
}
