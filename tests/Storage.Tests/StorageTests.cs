/*
 * Tests the Storage Manager at two levels. ClientJobs goes through Client and ClientVolume to a
 * host that HostFixture starts once for the class. ProviderRules calls storage providers, the
 * manifest cache, enumeration criteria, packages and the config directly. Items are Patch or
 * Product objects wrapped in StoredItem with fresh GUIDs, so tests do not collide on IDs. Test
 * parallelisation is disabled for the assembly, so the host and its volumes serve one test at a
 * time.
 */
using System;
using System.IO;
using System.Linq;
using Valvabex.Generics;
using Valvabex.Products;
using Valvabex.StorageManager;
using Valvabex.StorageManager.Contracts;
using Valvabex.StorageManager.Impl;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Storage.Tests
{
	/// <summary>
	/// The Storage Manager host started in process on the test configuration's ports (18731/18732)
	/// </summary>
	public sealed class HostFixture : IDisposable
	{
		private readonly StorageManagerService m_Host = new StorageManagerService(false);
		/// <summary>
		/// The host starts when xUnit creates the class fixture and stops when the fixture is
		/// disposed after the class's tests.
		/// </summary>
		public HostFixture() { m_Host.Start(); }
		public void Dispose() { m_Host.Stop(); }
	}

	public class ClientJobs : IClassFixture<HostFixture>
	{
		/// <summary>
		/// The description is derived from the name: "client job" gives "client job description",
		/// which the tests compare after a round trip through storage.
		/// </summary>
		internal static StoredItem NewItem(string Name, StoredItemAttributes Attributes = StoredItemAttributes.Default)
		{
			return new StoredItem((object)new Patch() { Name = Name, Description = Name + " description" }, Attributes) { ID = Guid.NewGuid(), Name = Name };
		}

		[Fact]
		public void ClientStoresEnumeratesRetrievesAndRemoves()
		{
			var client = new Client();
			var item = NewItem("client job");
			client.Store(item);

			StoredIDList ids;
			// Enumerates by the Patch type's full name and looks the ID up among the returned
			// keys.
			client.Enumerate(new EnumerationCriteria(typeof(Patch).FullName), out ids);
			Assert.True(ids.ContainsKey(item.ID));

			StoredItem back;
			client.Retrieve(item.ID, out back);
			Assert.Equal("client job description", back.As<Patch>().Description);

			client.Remove(item.ID);
			// After Remove, the same enumeration must no longer list the ID.
			client.Enumerate(new EnumerationCriteria(typeof(Patch).FullName), out ids);
			Assert.False(ids.ContainsKey(item.ID));
			client.Disconnect();
		}

		[Fact]
		public void ShrunkDatabaseStillServesItsItems()
		{
			var client = new Client();
			var item = NewItem("kept through shrink");
			client.Store(item);
			// The shrink comes between the store and the retrieve, so the item must survive it
			// intact.
			client.ShrinkDatabase();

			StoredItem back;
			client.Retrieve(item.ID, out back);
			Assert.Equal("kept through shrink description", back.As<Patch>().Description);
			client.Disconnect();
		}

		[Fact]
		public void ImmutableItemCannotBeOverwritten()
		{
			var client = new Client();
			var item = NewItem("immutable", StoredItemAttributes.Immutable);
			client.Store(item);
			// Storing the same immutable item a second time must throw.
			Assert.ThrowsAny<Exception>(() => client.Store(item));
			client.Disconnect();
		}

		[Fact]
		public void ImmutableItemCannotBeRemoved()
		{
			var client = new Client();
			var item = NewItem("immutable kept", StoredItemAttributes.Immutable);
			client.Store(item);
			// Both single and batch removal must throw, and the item must then still be
			// retrievable with its description.
			Assert.ThrowsAny<Exception>(() => client.Remove(item.ID));
			Assert.ThrowsAny<Exception>(() => client.RemoveBatch(new StoredIDList(new[] { item.ID })));

			StoredItem back;
			client.Retrieve(item.ID, out back);
			Assert.Equal("immutable kept description", back.As<Patch>().Description);
			client.Disconnect();
		}

		[Fact]
		public void VolumeIsRegisteredStoredIntoAndUnregistered()
		{
			var volumes = new ClientVolume();
			// Registers a named volume. A Client constructed with that name then stores into it,
			// apart from the default volume.
			volumes.RegisterVolume(new StorageVolumeParameters("TestVolume"));
			Assert.Contains("TestVolume", volumes.Volumes);

			var item = NewItem("in volume");
			var inVolume = new Client("TestVolume");
			inVolume.Store(item);
			StoredIDList ids;
			var inDefault = new Client();
			inDefault.Enumerate(new EnumerationCriteria(typeof(Patch).FullName), out ids);
			// The default-volume client must not see the item stored into TestVolume, while the
			// volume's own client must.
			Assert.False(ids.ContainsKey(item.ID));
			inVolume.Enumerate(new EnumerationCriteria(typeof(Patch).FullName), out ids);
			Assert.True(ids.ContainsKey(item.ID));
			inDefault.Disconnect();
			inVolume.Disconnect();

			// Unregistering at the end returns the volume list to its earlier state.
			volumes.UnregisterVolume(new StorageVolumeParameters("TestVolume"));
			Assert.DoesNotContain("TestVolume", volumes.Volumes);
			volumes.Disconnect();
		}

		[Fact]
		public void VolumeRegistrationLeavesInstrumentVolumesOutOfTheStorageValue()
		{
			// an instrument key lists a volume of its name until the key is gone (in lower case under Mono)
			string instrument = "instrument" + Guid.NewGuid().ToString("N");
			// The key name carries a fresh GUID in hex, so it cannot match an existing instrument.
			LocalRegistry.Valvabex.CreateSubKey("Instruments\\" + instrument).Close();
			var volumes = new ClientVolume();
			try
			{
				volumes.RegisterVolume(new StorageVolumeParameters("OtherVolume"));
				volumes.UnregisterVolume(new StorageVolumeParameters("OtherVolume"));
			}
			finally { LocalRegistry.Valvabex.DeleteSubKey("Instruments\\" + instrument); }
			// This check runs after finally has deleted the key. The register and unregister pair
			// must not have written the instrument's volume into the listed volumes.
			Assert.DoesNotContain(instrument, volumes.Volumes);
			volumes.Disconnect();
		}
	}

	public class ProviderRules
	{
		[Theory]
		[InlineData("LiteDB")]
		[InlineData("FileIO")]
		public void ProviderStoresBatchRetrievesAndEnumerates(string ProviderName)
		{
			// Runs once for each provider name given in InlineData.
			IStorageProvider provider = StorageProviderFactory.GetStorageProvider(ProviderName);
			// a product's type ID starts with a digit, which LiteDB 5 refuses as a collection name's start
			var item = new StoredItem(new Product() { ID = Guid.NewGuid(), Name = ProviderName + " product" });
			var batch = new StoredItemList();
			batch.Add(item);
			// Stores through StoreBatch with a one-item list, not through Store.
			provider.StoreBatch(batch);

			StoredItem back;
			provider.Retrieve(item.ID, out back);
			Assert.Equal(ProviderName + " product", back.As<Product>().Name);

			StoredIDList ids;
			provider.Enumerate(new EnumerationCriteria(typeof(Product).FullName), out ids);
			Assert.True(ids.ContainsKey(item.ID));
		}

		[Fact]
		public void ProviderImportsTheWholePackageForAnEmptyIDList()
		{
			IStorageProvider provider = StorageProviderFactory.GetStorageProvider("LiteDB");
			var package = new Package() { Name = "Whole" };
			var item = new StoredItem(new Product() { ID = Guid.NewGuid(), Name = "whole package product" });
			package.Add(item);

			// An empty IdentifiableList asks for the whole package. The returned IDs must include
			// the item, and the item must then be retrievable.
			Assert.Contains(item.ID, provider.ImportPackage(package, new Valvabex.Metadata.IdentifiableList()));
			StoredItem back;
			provider.Retrieve(item.ID, out back);
			Assert.Equal("whole package product", back.As<Product>().Name);
		}

		[Fact]
		public void ManifestCacheKeepsItsManifestsWhenAnotherWrapperIsMade()
		{
			IStorageProvider memory = StorageProviderFactory.GetStorageProvider("Memory");
			var first = new StorageProviderManifestCache<IStorageProvider>(memory, false);
			var item = ClientJobs.NewItem("pending");
			first.Store(item);
			// A second wrapper over the same Memory provider is made and discarded, and the first
			// wrapper must still report the item's manifest.
			new StorageProviderManifestCache<IStorageProvider>(memory, false);

			StoredItemManifest manifest;
			Assert.True(first.CheckOn(item.ID, out manifest));
		}

		[Fact]
		public void ManifestCacheReportsNoItemOfABatchThatFailedBeforeIt()
		{
			var cache = new StorageProviderManifestCache<IStorageProvider>(StorageProviderFactory.GetStorageProvider("Memory"), false);
			var never = ClientJobs.NewItem("never stored");
			var batch = new StoredItemList();
			// An entry under a fresh key but with ID Guid.Empty is added before "never", which
			// makes StoreBatch throw. The item added after it must then have no manifest.
			batch[Guid.NewGuid()] = new StoredItem((object)new Patch() { Name = "without an ID" }) { ID = Guid.Empty };
			batch.Add(never);

			Assert.ThrowsAny<Exception>(() => cache.StoreBatch(batch));
			StoredItemManifest manifest;
			Assert.False(cache.CheckOn(never.ID, out manifest));
		}

		[Fact]
		public void HybridProviderResolvesToFileIOWithoutMigrationLog()
		{
			var config = new StorageManagerConfig();
			config.AddAsParameter("StorageProvider", "Hybrid");
			config.AddAsParameter("DisableImmutableProtection", false);
			config.Validate();
			// Validate turns "Hybrid" into "FileIO" in the config itself.
			Assert.Equal("FileIO", config["StorageProvider"].AsString);
		}

		[Fact]
		public void ProviderForUnregisteredVolumeIsRefused()
		{
			// A volume named with a fresh GUID is never registered, so asking for its provider
			// throws ArgumentException.
			Assert.Throws<ArgumentException>(() => StorageProviderFactory.GetStorageProvider("LiteDB", "Unregistered" + Guid.NewGuid().ToString("N")));
		}

		[Fact]
		public void CriteriaMatchOnTypeParentPrefixAndModifiedWindow()
		{
			var parent = Guid.NewGuid();
			var item = new StoredItem((object)new Patch() { Name = "p" }, parent) { Name = "Alpha run" };
			// The item has parent "parent" and name "Alpha run". The prefix "Al" together with a
			// modified-after bound of two hours ago matches both the item and its manifest.
			var criteria = new EnumerationCriteria(parent, typeof(Patch).FullName) { NamePrefix = "Al", ModifiedAfter = DateTime.Now.AddHours(-2) };

			Assert.True(criteria.Matches(item));
			Assert.True(criteria.Matches(new StoredItemManifest(item)));
			// Each later case changes one filter: modified before now still matches, while another
			// parent, the Package type, prefix "Be" or modified before two hours ago each fail.
			Assert.True(new EnumerationCriteria(parent, typeof(Patch).FullName) { ModifiedBefore = DateTime.Now }.Matches(item));
			Assert.False(new EnumerationCriteria(Guid.NewGuid(), typeof(Patch).FullName).Matches(item));
			Assert.False(new EnumerationCriteria(parent, typeof(Package).FullName).Matches(item));
			Assert.False(new EnumerationCriteria(parent, typeof(Patch).FullName) { NamePrefix = "Be" }.Matches(item));
			Assert.False(new EnumerationCriteria(parent, typeof(Patch).FullName) { ModifiedBefore = DateTime.Now.AddHours(-2) }.Matches(item));
		}

		[Fact]
		public void PrefixLongerThanTheNameOrWithoutANameDoesNotMatch()
		{
			var item = new StoredItem((object)new Patch() { Name = "p" }) { Name = "Al" };
			// The prefix "Alpha" has five characters against the two-character name "Al", so it
			// must not match. A null name must not match either.
			var criteria = new EnumerationCriteria(typeof(Patch).FullName) { NamePrefix = "Alpha" };

			Assert.False(criteria.Matches(new StoredItemManifest(item)));
			Assert.False(criteria.Matches(item));
			item.Name = null;
			Assert.False(criteria.Matches(item));
		}

		[Fact]
		public void CriteriaWithoutAnyFilterAreRefused()
		{
			// Criteria with no filter fail validation, while setting only a name prefix is enough
			// to pass.
			Assert.Throws<ArgumentException>(() => new EnumerationCriteria().Validate());
			new EnumerationCriteria() { NamePrefix = "Pac" }.Validate();
		}

		private static string NewFolder()
		{
			// Each call creates a new, uniquely named folder under the temp path and returns its
			// full path.
			return Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "StorageTests" + Guid.NewGuid().ToString("N"))).FullName;
		}

		[Fact]
		public void PackageSerializesAndReadsBack()
		{
			var package = new Package() { Name = "Roundtrip" };
			var item = new StoredItem((object)new Patch() { Name = "packed" }) { ID = Guid.NewGuid(), Name = "packed" };
			package.Add(item);

			string filename;
			package.Serialize(out filename, NewFolder(), "", true, "phrase");
			// Read back with the same phrase that was passed to Serialize.
			var back = Package.FromFile(filename, "phrase");

			Assert.Equal("Roundtrip", back.Name);
			Assert.Equal("packed", back.Items[item.ID].As<Patch>().Name);
		}

		[Fact]
		public void PackageSerializesIntoADottedFolderUnderItsDottedName()
		{
			var folder = Directory.CreateDirectory(NewFolder() + ".d").FullName;
			var package = new Package() { Name = "Round.trip", Version = "1.2" };

			string filename;
			package.Serialize(out filename, folder, "", true, null);

			// The file name is the package name, "_v", the version with its dot replaced by "-",
			// and ".package": "Round.trip" with "1.2" gives "Round.trip_v1-2.package".
			Assert.True(File.Exists(Path.Combine(folder, "Round.trip_v1-2.package")));
			Assert.Equal("Round.trip", Package.FromFile(filename).Name);
		}

		[Fact]
		public void PackageFactoryLoadsTwoFilesOfTheSameName()
		{
			string first, second;
			new Package().Serialize(out first, NewFolder());
			new Package().Serialize(out second, NewFolder());

			// Two default packages, each in its own folder, share the name "Default", and both
			// must still be loaded, giving a count of 2.
			var packages = PackageFactory.Create<Package>(new[] { first, second });
			Assert.Equal(2, packages.Count);
			Assert.All(packages.Values, p => Assert.Equal("Default", p.Name));
		}

		[Fact]
		public void ManifestCacheIsRebuiltFromStoredFilesPerVolume()
		{
			var root = NewFolder();
			var item = new StoredItem((object)new Patch() { Name = "cached" }) { ID = Guid.NewGuid(), Name = "cached" };
			// The file path is built from the item's ID under a "Storage.Lab" folder, whose parent
			// directory is created before the write.
			var file = item.ID.GetLocalReference(Path.Combine(root, "Storage.Lab"));
			Directory.CreateDirectory(Path.GetDirectoryName(file));
			Serialization.ToFile(file, item, null);

			ManifestCacheByName rebuilt, recovered;
			// Indexing the root must rebuild the manifest of volume "Lab" from the stored file.
			// The index is then persisted and recovered from the same root.
			Assert.True(root.TryIndexStorageFiles(out rebuilt));
			Assert.Equal("cached", rebuilt["Lab"][item.ID].Name);
			Assert.True(rebuilt.TryPersist(root));
			Assert.True(root.TryRecover(out recovered));
			Assert.NotNull(recovered["Lab"][item.ID]);
		}
	}
}
