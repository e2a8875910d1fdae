/*
 * Registers a kit together with its protocol. It checks the kit's catalog number and description,
 * builds protocols from the given resource type with default attributes, and takes the first one.
 * It then links the kit to that protocol's ID and adds both to the stored items as hidden children
 * of the given parent.
 */
using System;
using System.Linq;

using Valvabex.Protocols;
using Valvabex.StorageManager.Contracts;
using Valvabex.Generics;

namespace Valvabex.Instruments.Ares.Installables
{
    public static partial class Common
    {


        /// <summary>
        /// protocolDisplayName is passed through to the protocol builder as its display name;
        /// leaving it null passes null.
        /// </summary>
        public static void CreateKitAndProtocol<TResource>(string kitCatalogNumber, string kitDescription, Guid parentID, StoredItemList items, string protocolDisplayName = null) {
            Validations.NotNullNorEmpty(kitCatalogNumber, nameof(kitCatalogNumber));
            Validations.NotNullNorEmpty(kitDescription, nameof(kitDescription));

            var kit = new AresKit(kitCatalogNumber, kitDescription);
            // Only the first protocol built from the resource type is used; if none is built,
            // protocol is null and reading its ID throws.
            var protocol = (from p in Common.CreateProtocolsFromResourceType<TResource>(
                                                                                            ProtocolAttributes.Default, 
                                                                                            "Default",
                                                                                            nameFilter: null,
                                                                                            classNameTransform: null,
                                                                                            displayFormat: "{0}",
                                                                                            displayDescription: "Maxwell {0} Protocol: {1}",
                                                                                            displayName: protocolDisplayName)
                            select p).FirstOrDefault();


            kit.ProtocolID = protocol.ID;

            // The protocol and the kit both go under the same parent and are both hidden.
            items.Populate(protocol, parentID, StoredItemAttributes.Hidden);
            items.Populate(kit, parentID, StoredItemAttributes.Hidden);

        }
    }
}
