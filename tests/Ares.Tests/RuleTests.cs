/*
 * Checks single rules of the instrument code without any host: kit barcode parsing and its
 * refusals, the heater's temperature range, writing and reading back a method package with and
 * without a catalog number, and a product's calibration signature.
 */
using System;
using System.IO;
using Valvabex.Instruments.Ares;
using Valvabex.Instruments.Ares.Packaging;
using Valvabex.Products;
using Xunit;

namespace Ares.Tests
{
    public class RuleTests
    {
        [Fact]
        public void KitBarcode_GoodOneIsParsed_ExpiryAtEndOfMonth()
        {
            // The barcode is the catalog number, then the lot number, then year and month. The
            // expiry is the last millisecond of that month, which the test builds as the first day
            // of the next month minus one millisecond.
            Assert.True(KitBox.TryParseBarcode("AS1010LOT0012024-02", out var kit));
            Assert.Equal("AS1010", kit.CatalogNumber);
            Assert.Equal("LOT001", kit.LotNumber);
            Assert.Equal(new DateTime(2024, 3, 1).AddMilliseconds(-1), kit.ExpirationDate);
        }

        /// <summary>
        /// The cases refused are a month of 13, a one-digit month, dashes between the parts, and
        /// null; in each case the out value must be null, not a partly filled kit.
        /// </summary>
        [Theory]
        [InlineData("AS1010LOT0012024-13")]
        [InlineData("AS1010LOT0012024-2")]
        [InlineData("AS1010-LOT001-2024-02")]
        [InlineData(null)]
        public void KitBarcode_BadOneIsRefused(string barcode)
        {
            Assert.False(KitBox.TryParseBarcode(barcode, out var kit));
            Assert.Null(kit);
        }

        [Theory]
        [InlineData(14.9)]
        [InlineData(60.1)]
        public void Heater_RefusesTemperatureOutside15To60(double celsius)
        {
            var proxy = new AresInstrumentProxy();

            Assert.Throws<ArgumentOutOfRangeException>(() => proxy.Heater.TurnOn(celsius));
        }

        [Fact]
        public void MethodPackage_WrittenIsReadBack()
        {
            var dir = Path.Combine(Path.GetTempPath(), "AresMethod" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            File.WriteAllText(Path.Combine(dir, "script.py"), "Runtime.Instrument.Door.Open()");
            File.WriteAllText(Path.Combine(dir, "method.xml"), "<MethodData><Name>BloodDNA</Name><CatalogNumber>AS1010</CatalogNumber><Description>Blood DNA kit</Description>" +
                "<Version>1.2.3</Version><AppVersion>1.0.0</AppVersion><PlatformVersion>1.0.0</PlatformVersion><ProtocolAttributes>0</ProtocolAttributes><Duration>00:35:00</Duration></MethodData>");
            var creator = new PackageCreator { ScriptFile = Path.Combine(dir, "script.py"), MethodDataFile = Path.Combine(dir, "method.xml") };

            // CreatePackage must run before PackageFilename is read. The name is built from Name
            // and Version, with the dots of 1.2.3 turned into dashes as v1-2-3.
            creator.CreatePackage(AresInstrumentType.Ares48);
            creator.CreatePackageFile(Path.Combine(dir, creator.PackageFilename));
            // Reading back gives text, in which the catalog number, the duration and the script
            // must all have survived the round trip.
            var text = PackageCreator.ReadPackageFile(Path.Combine(dir, creator.PackageFilename), AresInstrumentType.Ares48);

            Assert.Equal("MaxwellCSC_48_BloodDNA_v1-2-3.package", creator.PackageFilename);
            Assert.Contains("AS1010", text);
            Assert.Contains("00:35:00", text);
            Assert.Contains("Runtime.Instrument.Door.Open()", text);
        }

        [Fact]
        public void MethodPackage_WithoutCatalogNumberIsReadBack()
        {
            var dir = Path.Combine(Path.GetTempPath(), "AresMethod" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            File.WriteAllText(Path.Combine(dir, "script.py"), "Runtime.Instrument.Door.Open()");
            // The same method data without the CatalogNumber element; a missing catalog number
            // must stop neither writing nor reading, and only the duration and the script are
            // checked.
            File.WriteAllText(Path.Combine(dir, "method.xml"), "<MethodData><Name>BloodDNA</Name><Description>Blood DNA kit</Description>" +
                "<Version>1.2.3</Version><AppVersion>1.0.0</AppVersion><PlatformVersion>1.0.0</PlatformVersion><ProtocolAttributes>0</ProtocolAttributes><Duration>00:35:00</Duration></MethodData>");
            var creator = new PackageCreator { ScriptFile = Path.Combine(dir, "script.py"), MethodDataFile = Path.Combine(dir, "method.xml") };

            creator.CreatePackage(AresInstrumentType.Ares48);
            creator.CreatePackageFile(Path.Combine(dir, creator.PackageFilename));
            var text = PackageCreator.ReadPackageFile(Path.Combine(dir, creator.PackageFilename), AresInstrumentType.Ares48);

            Assert.Contains("00:35:00", text);
            Assert.Contains("Runtime.Instrument.Door.Open()", text);
        }

        [Fact]
        public void CalibrationSignature_IsCrcOfPlungerMagnetTray()
        {
            var product = AresProducts.GetAres("AresCSC48");
            var signatures = new ProductSignatures();

            AresProperties.GenerateSignatures(product.Properties, signatures);

            // The signature is pinned to the CRC32 of a fixed string, so any change in how
            // GenerateSignatures builds it from the product properties fails this test.
            Assert.Equal(Valvabex.Generics.CRC.CRC32.Calculate("38.38.1143"), signatures.Calibration);
        }
    }
}
