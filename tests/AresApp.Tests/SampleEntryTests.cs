/*
 * Tests of sample entry. They cover Quantus readings reaching subscribers as concentrations,
 * parsing typed concentrations, how a cartridge item is linked to its extraction position, filling
 * positions from portal sample records, and which kit status stops tray preprocessing. The Quantus
 * test points QuantusHelper at a temporary readings file through the QUANTUS_READINGS_FILE
 * environment variable. It clears the variable and deletes the file in a finally block so later
 * tests see no readings.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Valvabex.Instruments.Ares;
using Valvabex.Instruments.Ares.Common;
using Valvabex.Instruments.Ares.Services;
using Valvabex.Instruments.Ares.ViewModels;
using Valvabex.Portal.Model;
using Xunit;

namespace AresApp.Tests
{
    public class SampleEntryTests
    {
        [Fact]
        public void QuantusReadingReachesTheSampleEntryAsConcentration()
        {
            // Sample entry listens to QuantusHelper.QuantusDataReceived; the fluorometer is the
            // USBPortLib stand-in reading the file named by QUANTUS_READINGS_FILE.
            string file = Path.GetTempFileName();
            // The file has one valid line and one line with "bad" as its value. Each line becomes
            // one event, and the bad line gives a null concentration.
            File.WriteAllLines(file, new[] { "dsDNA,12.5,ng/ul", "dsDNA,bad,ng/ul" });
            Environment.SetEnvironmentVariable("QUANTUS_READINGS_FILE", file);
            try
            {
                var quantus = new QuantusHelper();
                var received = new List<double?>();
                // The handler is subscribed before Open so that no reading raised between Open and
                // Close is missed.
                quantus.QuantusDataReceived += (s, e) => received.Add(e.QuantitationData.Concentration);
                quantus.Open();
                quantus.Close();
                // Events arrive in file order: 12.5 first, then null for the unparsable line.
                Assert.Equal(new double?[] { 12.5, null }, received);
            }
            finally
            {
                // Runs even when an assert fails, so the variable and the temporary file never
                // outlive the test.
                Environment.SetEnvironmentVariable("QUANTUS_READINGS_FILE", null);
                File.Delete(file);
            }
        }

        [Fact]
        public void TypedConcentrationThatIsNoNumberIsEmpty()
        {
            Assert.Null(QuantusHelper.ToConcentration("abc"));
            Assert.Null(QuantusHelper.ToConcentration(" "));
            // Round trip: 3.25 formatted by ConcentrationToString parses back to 3.25.
            Assert.Equal(QuantusHelper.ToConcentration(QuantusHelper.ConcentrationToString(3.25)), 3.25);
        }

        [Fact]
        public void SelectingACartridgePutsItsPositionInUse()
        {
            var position = new ExtractionPosition { PositionNumber = 7 };
            // Selecting the item in the initializer marks its position in use and copies Sample
            // into SampleID. Position reads the position's number, 7.
            var item = new CartridgeItem(position) { Sample = "S-7", IsSelected = true };
            Assert.True(position.IsInUse);
            Assert.Equal("S-7", position.SampleID);
            Assert.Equal(7, item.Position);
            item.IsSelected = false;
            // Deselecting the item releases its position.
            Assert.False(position.IsInUse);
        }

        [Fact]
        public void OnlyGeneratedSampleIdsCountAsAutomatic()
        {
            // "Sample 12" counts as generated. "Sample 12b" does not, and neither does an item
            // with no sample.
            Assert.True(new CartridgeItem(1) { Sample = "Sample 12" }.IsAutoSample());
            Assert.False(new CartridgeItem(1) { Sample = "Sample 12b" }.IsAutoSample());
            Assert.False(new CartridgeItem(1).IsAutoSample());
            // An item with no sample and no elution is empty. An elution alone makes it non-empty.
            Assert.True(new CartridgeItem(2).IsEmpty);
            Assert.False(new CartridgeItem(2) { Elution = "E1" }.IsEmpty);
        }

        [Fact]
        public void PortalRecordsFillTheirPositionsOnly()
        {
            var model = new ExtractionProtocolModel(new AresKit(), new Valvabex.Protocols.Protocol(), null, "", 4);
            var records = new Dictionary<int, SampleRecord>
            {
                { 2, new SampleRecord { SampleID = "P2", KitCatalogNumber = "AS1234", KitLotNumber = "L1", KitExpirationDate = new DateTime(2030, 1, 31) } },
                { 9, new SampleRecord { SampleID = "P9" } }
            };
            // Record keys are position numbers, so key 2 fills the second position (list index 1).
            new PortalSampleDataParser().Parse(model, records);
            var positions = model.ExtractionPositions.ToList();
            Assert.True(positions[1].IsInUse);
            Assert.Equal("P2", positions[1].SampleID);
            Assert.Equal("AS1234", positions[1].KitBox.CatalogNumber);
            Assert.Equal("L1", positions[1].LotNumber);
            // Only one position holds P2 or P9, so the record with key 9 places no sample.
            Assert.Equal(1, positions.Count(p => p.SampleID == "P2" || p.SampleID == "P9"));
        }

        [Fact]
        public void OnlyAnExpiredTrayKitStopsPreprocessing()
        {
            // An expired kit returns false with a message. Unknown returns true but still sets a
            // message. Valid returns true with an empty message.
            var tray = new TrayProcessing { KitStatus = KitStatus.Expired };
            Assert.False(tray.ValidateKitExpirationDate());
            Assert.NotEmpty(tray.StatusMessage);
            tray.KitStatus = KitStatus.Unknown;
            Assert.True(tray.ValidateKitExpirationDate());
            Assert.NotEmpty(tray.StatusMessage);
            tray.KitStatus = KitStatus.Valid;
            Assert.True(tray.ValidateKitExpirationDate());
            // A valid kit resets StatusMessage to "", so the message from the Unknown case does
            // not linger.
            Assert.Equal("", tray.StatusMessage);
        }
    }
}
