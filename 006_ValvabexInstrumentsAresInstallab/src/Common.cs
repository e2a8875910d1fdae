/*
 * Creates one kit and its protocol from a resource type and adds both to a stored item list as
 * shared items under the given parent.
 */
using System;
using System.Linq;
using Valvabex.Generics;
using Valvabex.Generics.Business.Inventory;
using Valvabex.Generics.Configuration;
using Valvabex.Protocols;
using Valvabex.Protocols.BackingObject;
using Valvabex.Results;
using Valvabex.Scripting;
using Valvabex.StorageManager.Contracts;

namespace Valvabex.Instruments.Ares.Installables
{
	public static partial class Common
	{
		public static void CreateKitAndProtocol<TResource>(
			string kitCatalogNumber,
			string kitDescription,
			Guid parentID,
			StoredItemList items,
			string protocolDisplayName = null)
		{
			Validations.NotNullNorEmpty(kitCatalogNumber, nameof(kitCatalogNumber));
			Validations.NotNullNorEmpty(kitDescription, nameof(kitDescription));

			var kit = new AresKit(kitCatalogNumber, kitDescription);
			// Only the first protocol built from TResource is used. TResource must yield at least
			// one protocol, or reading protocol.ID throws.
			var protocol = CreateProtocolsFromResourceType<TResource>(0,
										"Default",
										null,
										null,
										"{0}",
										"Maxwell {0} Protocol: {1}",
										protocolDisplayName).FirstOrDefault();
			kit.ProtocolID = protocol.ID;

			items.Populate(protocol, parentID, StoredItemAttributes.Shared);
			items.Populate(kit, parentID, StoredItemAttributes.Shared);
		}

	}
}
