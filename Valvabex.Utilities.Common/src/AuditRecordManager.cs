/*
 * Builds an audit record with a fresh Guid and a new Identity, then stores it through a
 * StorageManager client, logging any failure in building or storing it rather than rethrowing.
 */
using System;

namespace Valvabex.Utilities.Common
{
	using Generics.Business;

	using Valvabex.Security;

	using Valvabex.StorageManager;
	using Valvabex.StorageManager.Contracts;

	public abstract class AuditRecordManager
	{
		public static void Create(string operation, string message, AuditItemOperationResult result)
		{
			// Declared outside the try so the finally block can disconnect it; it stays null if
			// building fails, hence the null-conditional call.
			StorageManager.Client sm = null;
			try
			{
				// builds the audit item
				AuditRecord AR = new AuditRecord()
				{
					ID = Guid.NewGuid(),
					Identity = new Identity(),
					Message = message,
					Operation = operation,
					Result = result
				};

				// stores the audit item
				sm = new StorageManager.Client();
				sm.Store(new StoredItem(AR, StoredItemAttributes.None));

			}
			catch (Exception ex)
			{
				Utilities.Common.LogManager.Log.Error("Error while storing audit record", ex);
			}
			finally
			{
				// disconnects the client
				sm?.Disconnect();
			}
		}
	}
}
