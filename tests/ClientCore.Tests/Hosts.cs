using System;
using Valvabex.StorageManager;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace ClientCore.Tests
{
	/// <summary>
	/// The Storage Manager host started in process on the test configuration's ports (28731/28732, in memory)
	/// </summary>
	public sealed class StorageHost : IDisposable
	{
		private readonly StorageManagerService m_Host = new StorageManagerService(false);
		public StorageHost() { m_Host.Start(); }
		public void Dispose() { m_Host.Stop(); }
	}
}
