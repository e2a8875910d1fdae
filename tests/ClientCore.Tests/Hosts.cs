using System;
using Valvabex.ProtocolManager;
using Valvabex.ResultManager;
using Valvabex.StorageManager;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace ClientCore.Tests
{
	/// <summary>
	/// The Storage (in memory), Result and Protocol Manager hosts started in process on the test
	/// configuration's ports (28731/28732, 28741, 28751); stopped when the tests are done
	/// </summary>
	public sealed class Hosts : IDisposable
	{
		private readonly StorageManagerService m_Storage = new StorageManagerService(false);
		private readonly ResultManagerService m_Results = new ResultManagerService(false);
		private readonly ProtocolManagerService m_Protocols = new ProtocolManagerService(false);

		public Hosts()
		{
			m_Storage.Start();
			m_Results.Start();
			m_Protocols.Start();
		}

		public void Dispose()
		{
			m_Protocols.Stop();
			m_Results.Stop();
			m_Storage.Stop();
		}
	}

	[CollectionDefinition("Hosts")]
	public class HostsCollection : ICollectionFixture<Hosts> { }
}
