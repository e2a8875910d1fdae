/*
 * Runs a protocol end to end through the client API against the in-process hosts, then exports its
 * result through the exporter plug-in defined here. StoreSimulator copies the platform PortSim
 * product under a new ID and name and appends this assembly to its Assemblies list. It then sets
 * FWID to the name and stores the product. Other test classes reuse StoreSimulator and the Echo
 * script.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using Valvabex.Client;
using Valvabex.ClientCore;
using Valvabex.Generics;
using Valvabex.Products;
using Valvabex.Protocols;
using Valvabex.Results;
using Xunit;

namespace ClientCore.Tests
{
	/// <summary>
	/// The test product's exporter plug-in (the product lists this assembly): writes the stored result's name and echo
	/// </summary>
	public class EchoExportProxy : ExportProxy
	{
		public override ExportData Export(Guid ExporterID, Guid TypeID, Guid ObjectID, ParameterList ExportParameters = null)
		{
			// ObjectID is the stored result's ID. The text is the result's name followed by the
			// echo value the script returned.
			var result = new StorageHelper().RetrieveObject<Result>(ObjectID);
			var text = result.Name + ": " + result.Metadata.Execution.ReturnedParameters["echo"].AsString;
			return new ExportData() { Name = result.Name + ".txt", Data = Encoding.UTF8.GetBytes(text) };
		}
	}

	[Collection("Hosts")]
	public class InstrumentTests
	{
		/// <summary>
		/// The IronPython line reads name and sets echo, so callers must supply both as variables.
		/// </summary>
		internal const string Echo = "echo = 'hello ' + str(name)\n";

		/// <summary>
		/// A simulator (PortSim) product and an echo protocol in storage; the product's plug-ins include this assembly
		/// </summary>
		internal static Product StoreSimulator(string Name)
		{
			var product = (Product)ProductFactory.GetPlatformProduct("PortSim");
			product.ID = Guid.NewGuid();
			product.Name = Name;
			product.RuntimeProperties["Assemblies"].Value = product.RuntimeProperties["Assemblies"].AsTypeOf<string[]>()
				.Concat(new[] { typeof(EchoExportProxy).Assembly.GetName().Name }).ToArray();
			// FWID is set to the product name, so a connection opened with that name matches
			// exactly this product.
			product.RuntimeProperties.AddAsParameter("FWID", Name);
			var storage = new StorageHelper();
			storage.StoreObject(product);
			return product;
		}

		[Fact]
		public void InstrumentRunsAProtocolAndExportsItsResult()
		{
			StoreSimulator("Client instrument");
			var storage = new StorageHelper();
			storage.StoreObject(ProtocolFactory.GetFromCode("Client echo", "echoes name", Echo, ProtocolType.IronPython));
			storage.StoreObject(new ExporterMetadata("Echo text", typeof(EchoExportProxy).FullName, fileExtension: ".txt"));

			var repository = new Repository(null);
			var instrument = repository.GetInstruments().First(i => i.Name == "Client instrument");
			var protocol = repository.GetProtocols().First(p => p.Name == "Client echo");
			// echo starts empty and comes back from the script as "hello client".
			protocol.AddVariable("name", "client");
			protocol.AddVariable("echo", "");
			var file = Path.GetTempFileName();

			instrument.ConnectAsync().Wait();
			try
			{
				// "client result" names the stored result. The exporter writes that name before
				// the echo, which gives "client result: hello client".
				instrument.RunProtocolAndExportAsync(protocol, "Echo text", file, "client result").Wait();
			}
			finally
			{
				// The instrument is disconnected even when the run or export fails.
				instrument.DisconnectAsync().Wait();
			}
			var exported = File.ReadAllText(file);
			File.Delete(file);
			Assert.Equal("client result: hello client", exported);
		}
	}
}
