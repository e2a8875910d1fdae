/*
 * Runs the IAdmin and FAdmin programs end to end and checks what they print or leave behind. Exe
 * starts each program under mono from the tree's bin folders, in a new temporary working folder,
 * and returns its standard output followed by its standard error. InstallAssist is instead driven
 * in process by calling its Main through reflection, and its exit code is read as a set of bits,
 * one per failed step, while a HostFixture runs the Storage Manager host for those tests. Before
 * any IAdminJobs test runs, its static constructor sets up the default account configuration and
 * gives the current user the Service role. Parallel runs are turned off for the whole assembly, so
 * tests that share the host, the registry, the install log and the system's groups run one at a
 * time.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using Microsoft.Win32;
using Valvabex.Generics;
using Valvabex.Products;
using Valvabex.Protocols;
using Valvabex.Security.Accounts;
using Valvabex.StorageManager;
using Valvabex.StorageManager.Contracts;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Admin.Tests
{
	/// <summary>
	/// Starts a program from its own bin folder the way its README line does: `mono X.exe args`.
	/// </summary>
	static class Exe
	{
		/// <summary>
		/// Program paths such as IAdmin/bin/Debug/IAdmin.exe are resolved against the folder four
		/// levels above the test's base directory; for a base directory of
		/// &lt;root&gt;/tests/Admin.Tests/bin/Debug/, that folder is &lt;root&gt;.
		/// </summary>
		static readonly string Root = Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "../../../.."));

		public static string Run(string Exe, string WorkDir, params string[] Args)
		{
			// Each argument is wrapped in double quotes so that one with spaces stays a single
			// argument, e.g. "-log", "a b" becomes "-log" "a b"; standard input is redirected too,
			// so the child is not attached to the test runner's console input.
			var info = new ProcessStartInfo("mono", "\"" + Path.Combine(Root, Exe) + "\" " + string.Join(" ", Args.Select(a => "\"" + a + "\"")))
			{ WorkingDirectory = WorkDir, UseShellExecute = false, RedirectStandardOutput = true, RedirectStandardError = true, RedirectStandardInput = true };
			// MONO_IOMAP=all makes Mono resolve paths without regard to case and accept
			// backslashes, so paths written for Windows still work.
			info.EnvironmentVariables["MONO_IOMAP"] = "all";
			using (var p = Process.Start(info))
			{
				// Both streams are drained asynchronously before waiting, because a child that
				// fills an unread pipe would block, and WaitForExit would then run out its
				// timeout.
				var output = p.StandardOutput.ReadToEndAsync();
				var errors = p.StandardError.ReadToEndAsync();
				// 180000 ms is three minutes; a program that runs longer fails the test here
				// instead of hanging the run.
				Assert.True(p.WaitForExit(180000), "program did not end");
				// The error text is appended after the output rather than interleaved with it,
				// which is enough for tests that only search the combined text.
				return output.Result + errors.Result;
			}
		}

		public static string NewFolder()
		{
			// The 32-digit GUID gives every call its own folder, so files written by one run are
			// never seen by another.
			var folder = Path.Combine(Path.GetTempPath(), "AdminTests", Guid.NewGuid().ToString("N"));
			Directory.CreateDirectory(folder);
			return folder;
		}
	}

	public class IAdminJobs
	{
		const string IAdmin = "IAdmin/bin/Debug/IAdmin.exe";

		/// <summary>
		/// Each call gets a fresh working folder; tests that must read back files pass their own
		/// folder to Exe.Run instead.
		/// </summary>
		static string Run(params string[] Args) { return Exe.Run(IAdmin, Exe.NewFolder(), Args); }

		static IAdminJobs()
		{
			// If this assertion throws, the type initializer fails, and every test of the class
			// then fails with a TypeInitializationException.
			Assert.True(AccountManager.CreateDefaultConfiguration(false).Wait(60000));
			// The role goes to the account the tests run under, which the IAdmin processes started
			// later also run as, so their -set and -reset jobs have the Service role.
			AccountManager.AssignRole(Environment.UserName, ValvabexRoles.Service);
		}

		[Fact]
		public void ListThenFirmwareVersionsOfTheSimulator()
		{
			string output = Run("-list", "-port", "PortSim", "-fw");
			Assert.Contains("No devices discovered", output);
			Assert.Contains("R Firmware Id  = 'Simulator'", output);
			Assert.Contains("R FPGA Id      = 'SimulatorFPGA'", output);
		}

		[Fact]
		public void GetAllReadsEveryField()
		{
			string output = Run("-port", "PortSim", "-get", "-all");
			Assert.Contains("(Instrument Name)", output);
			Assert.Contains("(GSP Set Flag)", output);
		}

		[Fact]
		public void GetSerialNumberDecodesTheStoredValue()
		{
			Assert.Contains("= 'SimulatorSN", Run("-port", "PortSim", "-get", "-sn"));
		}

		[Fact]
		public void SetWritesTheFieldsAsServiceAccount()
		{
			string output = Run("-port", "PortSim", "-set", "-name", "Lab1", "-runtime", "7", "-timeout", "30");
			Assert.DoesNotContain("Error during execution", output);
			Assert.Contains("= 'Lab1' (Instrument Name)", output);
			Assert.Contains("= '7' (Runtime Flags)", output);
			Assert.Contains("= '30' (Timeout)", output);
		}

		[Fact]
		public void ExportWritesTheReadValuesAndImportBacksUpFirst()
		{
			string folder = Exe.NewFolder();
			Exe.Run(IAdmin, folder, "-port", "PortSim", "-get", "-name", "-export", "f.nvs");
			var exported = Serialization.FromXML<ParameterList>(File.ReadAllText(Path.Combine(folder, "f.nvs")));
			Assert.Equal("U2ltdWxhdG9y", exported["InstrumentVariables.1"].AsString);

			// The backup is named after the serial number the instrument holds when the import starts.
			string output = Exe.Run(IAdmin, folder, "-port", "PortSim", "-set", "-sn", "ABC123", "-import", "f.nvs");
			Assert.Contains("Importing from 'f.nvs'", output);
			Assert.Contains("Done. powercycle your instrument.", output);
			// Exactly one backup must exist; the trailing * matches whatever suffix the tool
			// appends after BackupOnImport_.
			Assert.Single(Directory.GetFiles(folder, "BackupABC123_BackupOnImport_*.nvs"));
		}

		[Fact]
		public void OpRunsTheMicroscriptAndPrintsItsResult()
		{
			Assert.Contains("r=sA0/Simulator/", Run("-port", "PortSim", "-op", "sA0", "-res"));
		}

		[Fact]
		public void ResetWritesTheDefaultsRequest()
		{
			Assert.Contains("'SettingNVSDefaults.0' = '' (Reset All)", Run("-port", "PortSim", "-reset"));
		}

		[Fact]
		public void FpgaImageIsProgrammedThroughTheSimulator()
		{
			string folder = Exe.NewFolder();
			// 4096 bytes: the Base64 image ends in padding.
			File.WriteAllBytes(Path.Combine(folder, "fpga.rpd"), Enumerable.Range(0, 4096).Select(i => (byte)(i * 7)).ToArray());
			string output = Exe.Run(IAdmin, folder, "-port", "PortSim", "-fpga", "fpga.rpd");
			Assert.Contains("FPGA update completed successfully;", output);
			Assert.Contains("R FPGA Rev", output);
		}

		[Fact]
		public void MissingRequiredValueGivesTheSyntaxErrorAndNoConnection()
		{
			string output = Run("-port", "PortSim", "-set", "-name");
			// The expected text is matched character for character, including the two spaces
			// before "supplied".
			Assert.Contains("The '-set' parameter requires that the '-name' parameter is  supplied with a value.", output);
			Assert.Contains("iAdmin -fpga|-fw|-get|-import|-list|-op|-reset|-set|-ui", output);
			Assert.DoesNotContain("R '", output);
		}
	}

	public class FAdminJobs
	{
		const string FAdmin = "FAdmin/bin/Debug/FAdmin.exe";

		[Fact]
		public void RolesListsTheCurrentAccount()
		{
			Assert.Contains(Environment.UserName + "'s roles: ", Exe.Run(FAdmin, Exe.NewFolder(), "-roles"));
		}

		[Fact]
		public void InstallCreatesTheRoleGroups()
		{
			Exe.Run(FAdmin, Exe.NewFolder(), "-install");
			// This reads /etc/group, so the test needs a Unix host and rights to create groups;
			// the group name is the field before the first colon.
			var groups = File.ReadAllLines("/etc/group").Select(l => l.Split(':')[0]).ToList();
			Assert.Contains("ValvabexUsers", groups);
			Assert.Contains("ValvabexAdministrators", groups);
			Assert.Contains("ValvabexServiceTechnicians", groups);
		}

		[Fact]
		public void ArchiveCompressesTheMatchingFiles()
		{
			string folder = Exe.NewFolder();
			Directory.CreateDirectory(Path.Combine(folder, "src/sub"));
			File.WriteAllText(Path.Combine(folder, "src/a.txt"), "a");
			File.WriteAllText(Path.Combine(folder, "src/sub/b.log"), "b");
			File.WriteAllText(Path.Combine(folder, "src/sub/c.txt"), "c");

			// With -filter *.txt and -recurse, two of the three files match (a.txt and sub/c.txt),
			// and b.log is left out.
			Exe.Run(FAdmin, folder, "-archive", "out.zip", "-compress", "src", "-filter", "*.txt", "-recurse");
			using (var zip = Ionic.Zip.ZipFile.Read(Path.Combine(folder, "out.zip")))
				Assert.Equal(new[] { "src/a.txt", "src/sub/c.txt" }, zip.Entries.Select(e => e.FileName).OrderBy(n => n));
		}

		[Fact]
		public void ArchivePackagesStoredProtocolsWithTheVersion()
		{
			string folder = Exe.NewFolder();
			Directory.CreateDirectory(Path.Combine(folder, "items"));
			var protocol = new Protocol { ID = Guid.NewGuid(), Name = "Packaged" };
			Serialization.ToFile(Path.Combine(folder, "items/p.item"), new StoredItem((object)protocol) { ID = protocol.ID, Name = protocol.Name }, null);

			string output = Exe.Run(FAdmin, folder, "-archive", "items", "-package", "demo.package", "-ver", "1.2.3");
			Assert.Contains("created with 1 items.", output);
			// The package name combines the -package name and the version: demo.package with 1.2.3
			// becomes demo_v1-2-3.package, with the dots of the version turned into hyphens.
			var package = Package.FromFile(Path.Combine(folder, "demo_v1-2-3.package"), null);
			var packed = package.Items[protocol.ID].As<Protocol>();
			Assert.True(packed.Attributes.HasFlag(ProtocolAttributes.Export));
			Assert.Equal("v1.2.3", packed.MetaData.Versioning.SupportedBaselineVersion.ToLongString());
		}

		[Fact]
		public void SyslogsWithUacWritesTheEventLogEntries()
		{
			string folder = Exe.NewFolder();
			string output = Exe.Run(FAdmin, folder, "-syslogs", "events.log", "-uac");
			Assert.Contains("System event logs written to 'events.log'", output);
			Assert.True(File.Exists(Path.Combine(folder, "events.log")));
		}

		[Fact]
		public void GrantRefusesAWrongHint()
		{
			string output = Exe.Run(FAdmin, Exe.NewFolder(), "-grant", "wrong");
			Assert.Contains("Aborted: supplied hint is invalid.", output);
			// A refused hint must not print anything containing ValvabexService, which also rules
			// out ValvabexServiceTechnicians, since that name contains it.
			Assert.DoesNotContain("ValvabexService", output);
		}

		[Fact]
		public void UnknownCommandGroupIsRefusedWithTheSyntax()
		{
			// -groups is not one of the commands fAdmin accepts, so it prints its syntax line
			// instead of running anything.
			string output = Exe.Run(FAdmin, Exe.NewFolder(), "-groups", "Lab");
			Assert.Contains("You must supply at least one of the following commands", output);
			Assert.Contains("fAdmin -archive|-grant|-recycle|-roles|-syslogs", output);
		}
	}

	/// <summary>
	/// The Storage Manager host in process on this test configuration's ports (48731/48732)
	/// </summary>
	public sealed class HostFixture : IDisposable
	{
		private readonly StorageManagerService m_Host = new StorageManagerService(false);
		/// <summary>
		/// The section is read on this single thread before Start lets the host's threads run,
		/// which is the order the note below relies on; xUnit builds one fixture for all
		/// InstallAssistJobs tests and disposes it after the last one.
		/// </summary>
		public HostFixture() { ReadSerializerSection(); m_Host.Start(); }

		/// <summary>
		/// Mono's configuration reader is not thread-safe on the first read of a section group: two host threads reading
		/// the serializer's section at once make one fail, and with it EnumerationCriteria's type initializer for good
		/// </summary>
		internal static void ReadSerializerSection() { System.Configuration.ConfigurationManager.GetSection("system.runtime.serialization/dataContractSerializer"); }
		public void Dispose() { m_Host.Stop(); }
	}

	/// <summary>
	/// InstallAssist's Main in process: its exit code is the set of failed steps.
	/// </summary>
	public class InstallAssistJobs : IClassFixture<HostFixture>
	{
		static int Run(params string[] Args)
		{
			// The assembly is loaded by name from the test's probing path; GetMethod finds only a
			// public Main, and an exception inside Main reaches the test wrapped in a
			// TargetInvocationException.
			var main = Assembly.Load("InstallAssist").GetType("Valvabex.Tools.InstallAssist.Program").GetMethod("Main");
			return (int)main.Invoke(null, new object[] { Args });
		}

		[Fact]
		public void AccountsInitializesTheGroups()
		{
			// 0 means that no step failed.
			Assert.Equal(0, Run("-accounts"));
		}

		[Fact]
		public void BinsUpdatesOnlyProductsDefiningThePath()
		{
			var with = new Product { ID = Guid.NewGuid(), Name = "with bins" };
			with.RuntimeProperties.AddOrReplace(new Parameter { Name = "DefaultPathBins", Value = "old" });
			var without = new Product { ID = Guid.NewGuid(), Name = "without bins" };
			// The products are stored in the volume named Default, the same one passed to -bins
			// below, through the host that the fixture started.
			var client = new Client("Default");
			client.Store(new StoredItem((object)with) { ID = with.ID, Name = with.Name });
			client.Store(new StoredItem((object)without) { ID = without.ID, Name = without.Name });

			Assert.Equal(0, Run("-bins", "new", "-volume", "Default"));

			StoredItem back;
			client.Retrieve(with.ID, out back);
			Assert.Equal("new", back.As<Product>().RuntimeProperties["DefaultPathBins"].AsString);
			client.Retrieve(without.ID, out back);
			Assert.False(back.As<Product>().RuntimeProperties.ContainsKey("DefaultPathBins"));
			client.Disconnect();
		}

		[Fact]
		public void LogAppendsTheEntry()
		{
			string folder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "Valvabex/Tools/Logs");
			Directory.CreateDirectory(folder);
			// The GUID makes the text unique, so finding it proves this run appended it even when
			// the log already holds older entries.
			string text = "entry " + Guid.NewGuid();

			Assert.Equal(0, Run("-log", text));
			Assert.Contains(text, File.ReadAllText(Path.Combine(folder, "Valvabex Software Installations.log")));
		}

		[Fact]
		public void WaitEndsAtOnceWithoutTheService()
		{
			Assert.Equal(0, Run("-wait"));
		}

		[Fact]
		public void FailedStepsAddTheirFlags()
		{
			// no Windows service manager (-restart) nor WMI (-uninstall) here
			Assert.Equal(0x4 | 0x2, Run("-restart", "-uninstall"));
		}

		[Fact]
		public void PlatformFlagsAnInstalledCommonPlatform()
		{
			const string uninstall = @"SOFTWARE\Wow6432Node\Microsoft\Windows\CurrentVersion\Uninstall";
			// This registers a fake entry under the 32-bit view's uninstall key, with a display
			// name that -platform should recognise as an installed Common Platform.
			using (var key = Registry.LocalMachine.CreateSubKey(uninstall + @"\AdminTestsPlatform"))
				key.SetValue("DisplayName", "Valvabex Common Platform 2.1");
			// The finally removes the fake entry even when the assertion fails, so neither the
			// check below nor later runs see it.
			try { Assert.Equal(0x40, Run("-platform")); }
			finally { Registry.LocalMachine.DeleteSubKeyTree(uninstall + @"\AdminTestsPlatform"); }
			// With the entry gone, -platform returns 0, which shows that the 0x40 bit came only
			// from the registry entry.
			Assert.Equal(0, Run("-platform"));
		}
	}
}
