/*
 * Runs the SAdmin and SAudit consoles against the Storage Manager host and checks both their
 * console output and what they leave in storage. Each program's bin folder is copied once, when
 * the class is first used, and every test then works in a new folder of its own. The static
 * constructor gives the current user the storage manager role before any test runs. The tests
 * cover a package import, a product patch that SAudit then lists, duplicating an audit record, and
 * SAudit listing an import on the default volume.
 */
using System;
using System.IO;
using Valvabex.Generics.Business;
using Valvabex.Security;
using Valvabex.Security.Accounts;
using Valvabex.StorageManager;
using Valvabex.StorageManager.Contracts;
using Xunit;

namespace Admin.Tests
{
	/// <summary>
	/// SAdmin and SAudit run as `mono X.exe args` from a copy of their bin folder whose config names this
	/// test configuration's Storage Manager host (48731/48732) instead of the hand-started one (8731/8732)
	/// </summary>
	public class StorageAdminJobs : IClassFixture<HostFixture>
	{
		/// <summary>
		/// The fourth parent of the test's bin folder; program bin folders and test data paths are
		/// resolved from here.
		/// </summary>
		static readonly string Root = Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "../../../.."));

		static string Copy(string Bins, string Program)
		{
			string folder = Exe.NewFolder();
			// Every file of the bin folder is copied, not just the exe, so the copy runs next to
			// the same assemblies while using its own rewritten config.
			foreach (var file in Directory.GetFiles(Path.Combine(Root, Bins)))
				File.Copy(file, Path.Combine(folder, Path.GetFileName(file)));
			string config = Path.Combine(folder, Program + ".config");
			// The trailing '/' limits the replacement to exactly these two ports, so a longer port
			// number that starts with the same digits is left alone.
			File.WriteAllText(config, File.ReadAllText(config).Replace("localhost:8731/", "localhost:48731/").Replace("localhost:8732/", "localhost:48732/"));
			return Path.Combine(folder, Program);
		}

		/// <summary>
		/// Built once during type initialization and shared by all tests in the class; tests only
		/// run these copies and never change them.
		/// </summary>
		static readonly string SAdmin = Copy("SAdmin/bin/Debug", "SAdmin.exe");
		static readonly string SAudit = Copy("SAudit/bin/Debug", "SAudit.exe");

		static StorageAdminJobs()
		{
			Assert.True(AccountManager.CreateDefaultConfiguration(false).Wait(60000));
			AccountManager.AssignRole(Environment.UserName, ValvabexRoles.StorageManager);
		}

		/// <summary>
		/// Returns only the file name, so callers give it relative to Folder, as the direct import
		/// below does with Path.Combine.
		/// </summary>
		static string Demo(string Folder)
		{
			File.Copy(Path.Combine(Root, "tests/Storage.Tests/data/Demo.package"), Path.Combine(Folder, "Demo.package"));
			return "Demo.package";
		}

		[Fact]
		public void SAdminImportsAndPatchesAndSAuditListsThePatch()
		{
			string folder = Exe.NewFolder();
			string output = Exe.Run(SAdmin, folder, "-import", Demo(folder));
			Assert.Contains("Successfully imported package 'Demo' with 2 items", output);

			// The import is checked in storage itself: the item with this ID must now exist on the
			// Default volume with the child's name.
			var client = new Client("Default");
			StoredItem child;
			client.Retrieve(new Guid("33333333-0000-0000-0000-000000000004"), out child);
			client.Disconnect();
			Assert.Equal("Package child", child.Name);

			File.Copy(Path.Combine(Root, "tests/Storage.Tests/data/demo-product.xml"), Path.Combine(folder, "demo-product.xml"));
			Exe.Run(SAdmin, folder, "-import", "demo-product.xml", "-product");
			// Sets the int property Retries to 3 on the imported product; SAudit over the current
			// day must then list it as "|product name:key=value;|".
			output = Exe.Run(SAdmin, folder, "-patch", "-product", "22222222-0000-0000-0000-000000000002", "-type", "int", "Retries=3");
			Assert.Contains("Product 'Demo product' stored, done.", output);
			Assert.Contains("|Demo product:Retries=3;|", Exe.Run(SAudit, folder, "-vol", "-this", "day"));
		}

		[Fact]
		public void SAdminDuplicatesAnAuditRecordWithoutADate()
		{
			// Service is added on top of the storage manager role given by the static constructor,
			// before the record is stored.
			AccountManager.AssignRole(Environment.UserName, ValvabexRoles.Service);
			// No date is set on the record, which is the case the test name describes; -copies
			// asks SAdmin for two duplicates.
			var record = new AuditRecord { ID = Guid.NewGuid(), Operation = "SAdmin job", Message = "dup", Result = AuditItemOperationResult.Success, Identity = new Identity() };
			var client = new Client("Default");
			client.Store(new StoredItem((object)record) { ID = record.ID, Name = record.ToString() });
			client.Disconnect();

			string output = Exe.Run(SAdmin, Exe.NewFolder(), "-dup", record.ID.ToString(), "-copies", "2");
			Assert.Contains("Storing... Done.", output);
		}

		[Fact]
		public void SAuditListsTheImportOfTheDefaultVolumeWhenVolHasNoName()
		{
			string folder = Exe.NewFolder();
			var client = new Client("Default");
			// The import goes through the client instead of SAdmin, so SAudit's bare -vol must
			// find it on the Default volume; the "parameter must" check makes sure SAudit did not
			// reject the empty volume name.
			client.ImportPackage(Package.FromFile(Path.Combine(folder, Demo(folder)), null));
			client.Disconnect();

			string output = Exe.Run(SAudit, folder, "-vol", "-this", "day");
			Assert.DoesNotContain("parameter must", output);
			Assert.Contains("|ImportPackage ", output);
			Assert.Contains("|Package 'Demo' v0.0.0.0|", output);
		}
	}
}
