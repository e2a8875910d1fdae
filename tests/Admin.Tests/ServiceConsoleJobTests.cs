using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Valvabex.Generics;
using Valvabex.Products;
using Valvabex.ProtocolManager;
using Valvabex.ProtocolManager.Contracts;
using Valvabex.Protocols;
using Valvabex.Protocols.Sequencer;
using Valvabex.Protocols.Sequencer.PythonStylers;
using Valvabex.Security.Accounts;
using Valvabex.Sessions;
using Valvabex.StorageManager;
using Valvabex.StorageManager.Contracts;
using Xunit;

namespace Admin.Tests
{
	/// <summary>
	/// Starts a console that talks to the services the way its README line does (`mono X.exe args` in a work folder),
	/// from a copy of its exe whose config points at this test configuration's hosts (487xx for 87xx); its own bin
	/// folder is on MONO_PATH.
	/// </summary>
	static class ServiceConsole
	{
		static readonly string Root = Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "../../../.."));

		public static string Run(string Program, out bool Ended, params string[] Args)
		{
			string bins = Path.GetDirectoryName(Path.Combine(Root, Program)), name = Path.GetFileName(Program), work = Exe.NewFolder();
			File.Copy(Path.Combine(bins, name), Path.Combine(work, name));
			File.WriteAllText(Path.Combine(work, name + ".config"), File.ReadAllText(Path.Combine(bins, name + ".config")).Replace("localhost:87", "localhost:487"));
			var info = new ProcessStartInfo("mono", name + " " + string.Join(" ", Args.Select(a => a.Replace("{bins}", new Uri(work + "/").MakeRelativeUri(new Uri(bins + "/")).OriginalString))))
			{ WorkingDirectory = work, UseShellExecute = false, RedirectStandardOutput = true, RedirectStandardError = true };
			info.EnvironmentVariables["MONO_IOMAP"] = "all";
			info.EnvironmentVariables["MONO_PATH"] = bins;
			using (var p = Process.Start(info))
			{
				var output = p.StandardOutput.ReadToEndAsync();
				var errors = p.StandardError.ReadToEndAsync();
				Ended = p.WaitForExit(60000);
				if (!Ended) p.Kill();
				return output.Result + errors.Result;
			}
		}
	}

	/// <summary>
	/// The Storage (LiteDB) and Protocol Manager hosts in process on this test configuration's ports (48731/48732,
	/// 48751); each stop gets a bounded wait, since closing duplex channels can hang under Mono
	/// </summary>
	public sealed class ServicesFixture : IDisposable
	{
		private readonly StorageManagerService m_Storage = new StorageManagerService(false);
		private readonly ProtocolManagerService m_Protocols = new ProtocolManagerService(false);
		public ServicesFixture() { HostFixture.ReadSerializerSection(); m_Storage.Start(); m_Protocols.Start(); }
		public void Dispose()
		{
			Task.Run(() => m_Protocols.Stop()).Wait(TimeSpan.FromSeconds(20));
			Task.Run(() => m_Storage.Stop()).Wait(TimeSpan.FromSeconds(10));
		}
	}

	public class AresAdminJobs : IClassFixture<ServicesFixture>
	{
		const string AresAdmin = "Ares.Admin/bin/Debug/Ares.Admin.exe";

		[Fact]
		public void InstallAllStoresTheProductsAndServiceAddsItsProtocols()
		{
			bool ended;
			StoredIDList products, protocols;
			ServiceConsole.Run(AresAdmin, out ended, "-uninstall", "-install", "-all", "-src", "{bins}");
			var volume = new Valvabex.StorageManager.Client("AresCSC48");
			volume.Enumerate(new EnumerationCriteria(typeof(Product).FullName), out products);
			Assert.Contains("AresCSC48Sim", products.Values.Select(p => p.Name));
			ServiceConsole.Run(AresAdmin, out ended, "-install", "-all", "-service", "-src", "{bins}");
			volume.Enumerate(new EnumerationCriteria(typeof(Protocol).FullName), out protocols);
			volume.Disconnect();
			Assert.Contains("FunctionalTest", protocols.Values.Select(p => p.Name));
		}
	}

	public class PAdminJobs : IClassFixture<ServicesFixture>
	{
		const string PAdmin = "PAdmin/bin/Debug/PAdmin.exe";

		[Fact]
		public void ExecSyncReturnsWhenTheTaskEndsAndAtOnceWhenRefused()
		{
			Assert.True(AccountManager.CreateDefaultConfiguration(false).Wait(60000));
			AccountManager.AssignRole(Environment.UserName, ValvabexRoles.Administrator);
			// the simulator product and a protocol "Hello" in storage (as install-simulator.csx does); a session on it
			var product = (Product)ProductFactory.GetPlatformProduct("PortSim");
			product.ID = new Guid("6d1c2a52-55a4-4b0e-9b0c-0a6d6b1f4e01");
			product.Name = "PAdmin job product";
			var hello = (Protocol)ProtocolFactory.GetFromCode("PAdminHello", "says hello", "echo = 'hello ' + str(name)\n", ProtocolType.IronPython);
			hello.ID = new Guid("6d1c2a52-55a4-4b0e-9b0c-0a6d6b1f4e02");
			// and a sequencer protocol, stored as the protocol editor stores it: count to 3, then say so
			var root = ProtocolElementFactory.Sequence.CreateForLoop(1);
			root.Elements.Add(ProtocolElementFactory.Execute.CreateRawCode("count = 0"));
			var loop = ProtocolElementFactory.Sequence.CreateForLoop(3);
			loop.Elements.Add(ProtocolElementFactory.Execute.CreateRawCode("count = count + 1"));
			root.Elements.Add(loop);
			root.Elements.Add(ProtocolElementFactory.Execute.CreateRawCode("Runtime.Events.Message('counted ' + str(count))"));
			var counting = new StyledProtocol { ID = new Guid("6d1c2a52-55a4-4b0e-9b0c-0a6d6b1f4e03"), Name = "PAdminCount" };
			new ProtocolStylerEngine(new PythonStylerRegistry()).Style(root, ref counting);
			var storage = new Valvabex.StorageManager.Client();
			storage.Store(new StoredItem(product));
			storage.Store(new StoredItem(hello));
			storage.Store(new StoredItem(counting, StoredItemAttributes.None));
			storage.Disconnect();
			var session = new Valvabex.ProtocolManager.Client();
			Guid id;
			SessionStatus status;
			session.Connect(new SessionProperties() { ManagedProduct = product }, out id, out status);

			// the test configuration allows 2 tasks until they are removed: two runs end, the third is refused
			bool ended;
			string output = ServiceConsole.Run(PAdmin, out ended, "-session", id.ToString(), "-exec", "PAdminHello", "name=World", "-sync");
			Assert.True(ended, output);
			Assert.Contains("Protocol 'PAdminHello' execution complete", output);
			output = ServiceConsole.Run(PAdmin, out ended, "-session", id.ToString(), "-exec", "PAdminCount", "-sync", "-result");
			Assert.True(ended, output);
			Assert.Contains("<Message>counted 3</Message>", output);
			TaskList tasks;
			session.EnumerateTasks(out tasks);
			Assert.Equal(2, tasks.Values.Count(t => ((TaskInfo)t).Complete));

			string refused = ServiceConsole.Run(PAdmin, out ended, "-session", id.ToString(), "-exec", "PAdminHello", "name=World", "-sync");
			Assert.True(ended, refused);
			Assert.Contains("Maximum concurrent tasks threshold violated", refused);

			session.Terminate();
			session.Disconnect();
		}

		[Fact]
		public void ListenAfterAnAsyncExecWaitsForTheSessionToEnd()
		{
			Assert.True(AccountManager.CreateDefaultConfiguration(false).Wait(60000));
			AccountManager.AssignRole(Environment.UserName, ValvabexRoles.Administrator);
			var product = (Product)ProductFactory.GetPlatformProduct("PortSim");
			product.ID = new Guid("6d1c2a52-55a4-4b0e-9b0c-0a6d6b1f4e11");
			product.Name = "PAdmin listen product";
			var hello = (Protocol)ProtocolFactory.GetFromCode("PAdminListenHello", "says hello", "echo = 'hello ' + str(name)\n", ProtocolType.IronPython);
			hello.ID = new Guid("6d1c2a52-55a4-4b0e-9b0c-0a6d6b1f4e12");
			// profiled before (a valid baseline), so the Protocol Manager runs it at once
			hello.MetaData.Execution.Metrics.Baseline.StepCount = 1;
			hello.MetaData.Execution.Metrics.Baseline.RunningTime = TimeSpan.FromSeconds(1);
			var storage = new Valvabex.StorageManager.Client();
			storage.Store(new StoredItem(product));
			storage.Store(new StoredItem(hello));
			storage.Disconnect();
			var session = new Valvabex.ProtocolManager.Client();
			Guid id;
			SessionStatus status;
			session.Connect(new SessionProperties() { ManagedProduct = product }, out id, out status);

			// the task ends within seconds while PAdmin listens; listening goes on until the session ends
			bool ended = false;
			var run = Task.Run(() => ServiceConsole.Run(PAdmin, out ended, "-session", id.ToString(), "-exec", "PAdminListenHello", "name=World", "-listen"));
			Assert.False(run.Wait(TimeSpan.FromSeconds(20)), run.IsCompleted ? run.Result : "");

			session.Terminate();
			Task.Run(() => session.Disconnect()).Wait(TimeSpan.FromSeconds(10));
			Assert.True(run.Wait(TimeSpan.FromSeconds(60)));
			Assert.True(ended, run.Result);
			Assert.Contains("' complete", run.Result);
		}
	}
}
