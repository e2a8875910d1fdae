/*
 * Builds the kit list from two resource types: descriptions for every kit, plus a
 * catalog-number-to-protocol-name map resolved against the given protocols.
 */
using System.Linq;
using Valvabex.Generics;
using Valvabex.Protocols;

namespace Valvabex.Instruments.Ares.Installables
{
	public static class AresKits
	{
		public static AresKitList GetKitMaps<TResourceKitDescription, TResourceKitMapping>(IProtocolList Protocols)
		{
			var list = new AresKitList();
			var kitDescriptions = ResourceUtils.GetAllStringValuesIn(typeof(TResourceKitDescription));
			var kitProtocolMaps = ResourceUtils.GetAllStringValuesIn(typeof(TResourceKitMapping));
			foreach (var kitDescription in kitDescriptions)
			{
				string protocolName;
				var kit = new AresKit(kitDescription.Key, kitDescription.Value);
				// Unmapped or unmatched kits are still added with ProtocolID unset. When several
				// protocols share a name, the first one wins.
				if (kitProtocolMaps.TryGetValue(kit.CatalogNumber, out protocolName))
				{
					var protocol = Protocols.Where(p => p.Name == protocolName).FirstOrDefault();
					if(protocol != null)
					{
						kit.ProtocolID = protocol.ID;
					}
				}
				list.Add(kit);
			}
			return list;
		}
	}
 
}
