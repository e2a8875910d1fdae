/*
 * Builds the kit list from string resources. One resource type gives each kit's catalog number and
 * description. A second maps catalog numbers to protocol names, and the caller's protocol list
 * turns each name into a protocol ID.
 */
using System;
using System.Linq;

using Valvabex.Protocols;

using Valvabex.Generics;

using Valvabex.Generics.Business.Inventory;


namespace Valvabex.Instruments.Ares.Installables
{
    public static class AresKits
    {
        public static AresKitList GetKitMaps<TResourceKitDescription, TResourceKitMapping>(IProtocolList Protocols) 
        {
            var kits = new AresKitList();
            // Both lookups are keyed by catalog number; the first supplies descriptions and the
            // second protocol names.
            var kitResources = ResourceUtils.GetAllStringValuesIn(typeof(TResourceKitDescription));
            var kitMaps = ResourceUtils.GetAllStringValuesIn(typeof(TResourceKitMapping));

            foreach (var kitResource in kitResources) 
            {
                var catalogNumber = kitResource.Key;
                var description   = kitResource.Value;

                var kit = new AresKit(catalogNumber, description);

                String protocolName;
                var hasProtocolMapping = kitMaps.TryGetValue(kit.CatalogNumber, out protocolName);

                if (hasProtocolMapping) 
                {
                    // The first protocol with a matching name wins; a kit with no mapping, or
                    // whose mapped name matches no protocol, is still added, just without a
                    // protocol ID.
                    var protocol = (from p in Protocols where p.Name == protocolName select p).FirstOrDefault();

                    if (protocol != null) 
                    {
                        kit.ProtocolID = protocol.ID;
                    }

                }

                kits.Add(kit);
            }

            return kits;
        }
    }
}
