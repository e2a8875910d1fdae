using System;
using System.Threading.Tasks;
using Valvabex.ResultManager;
using Valvabex.StorageManager;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Ares.Tests
{
	/// <summary>
	/// The Storage (in memory) and Result Manager hosts started in process on the test configuration's ports
	/// (61731/61732, 61741); each stop gets a bounded wait, since closing duplex channels can hang under Mono
	/// </summary>
	public sealed class Hosts : IDisposable
	{
		private readonly StorageManagerService m_Storage = new StorageManagerService(false);
		private readonly ResultManagerService m_Results = new ResultManagerService(false);

		public Hosts()
		{
			m_Storage.Start();
			m_Results.Start();
		}

		public void Dispose()
		{
			Task.Run(() => m_Results.Stop()).Wait(TimeSpan.FromSeconds(10));
			Task.Run(() => m_Storage.Stop()).Wait(TimeSpan.FromSeconds(10));
		}
	}

	[CollectionDefinition("Hosts")]
	public class HostsCollection : ICollectionFixture<Hosts> { }
}
