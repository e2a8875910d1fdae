/*
 * Checks the client Repository's listings and InstrumentConnection's session rules against the
 * in-process hosts. NewProduct builds an unstored product with a fresh ID and a FWID runtime
 * property. The first test shows that a Consumable product is kept out of the instrument list. The
 * second shows that a connection's firmware ID must match exactly one stored product.
 */
using System;
using System.Linq;
using Valvabex.Client;
using Valvabex.ClientCore;
using Valvabex.Products;
using Valvabex.Protocols;
using Valvabex.Results;
using Xunit;

namespace ClientCore.Tests
{
	[Collection("Hosts")]
	public class RepositoryTests
	{
		internal static Product NewProduct(string Name, string FirmwareID, ProductAttributes Attributes = ProductAttributes.None)
		{
			var product = new Product() { ID = Guid.NewGuid(), Name = Name, Attributes = Attributes };
			product.RuntimeProperties.AddAsParameter("FWID", FirmwareID);
			return product;
		}

		[Fact]
		public void RepositoryListsInstrumentsProtocolsAndExporters()
		{
			var storage = new StorageHelper();
			storage.StoreObject(NewProduct("Lookup instrument", "FW-LOOKUP"));
			storage.StoreObject(NewProduct("Lookup plate", "FW-PLATE", ProductAttributes.Consumable));
			storage.StoreObject(new Protocol() { Name = "Lookup protocol" });
			// Only the exporter's name and file extension are checked here.
			storage.StoreObject(new ExporterMetadata("Lookup exporter", typeof(ExporterMetadata).FullName, fileExtension: ".tsv"));

			var repository = new Repository(null);
			var instruments = repository.GetInstruments().Select(i => i.Name).ToList();
			Assert.Contains("Lookup instrument", instruments);
			Assert.DoesNotContain("Lookup plate", instruments);
			Assert.Contains("Lookup protocol", repository.GetProtocols().Select(p => p.Name));
			var exporter = repository.GetExporters().Single(e => e.Name == "Lookup exporter");
			Assert.Equal(".tsv", exporter.FileExtension);
		}

		[Fact]
		public void SessionIsRefusedWithoutExactlyOneStoredInstrument()
		{
			// No stored product has FW-NONE, so CreateSession throws InstrumentNotFoundException.
			var connection = new InstrumentConnection(null, "FW-NONE", "proxy") { SessionTimeout = 1 };
			Assert.Throws<InstrumentNotFoundException>(() => connection.CreateSession());

			var storage = new StorageHelper();
			storage.StoreObject(NewProduct("Twin A", "FW-TWIN"));
			storage.StoreObject(NewProduct("Twin B", "FW-TWIN"));
			connection = new InstrumentConnection(null, "FW-TWIN", "proxy") { SessionTimeout = 2 };
			// Two stored products share FW-TWIN, so the session is refused with
			// MultipleInstrumentsFoundException.
			Assert.Throws<MultipleInstrumentsFoundException>(() => connection.CreateSession());
			// After the refused session, SessionID is still Guid.Empty.
			Assert.Equal(Guid.Empty, connection.SessionID);
		}
	}
}
