using System;
using System.Linq;

using Valvabex.Generics;
using Valvabex.Products;
using Valvabex.Protocols;

namespace Valvabex.Instruments.Ares.Installables
{
    public static partial class Common
    {
        /// <summary>
        /// Builds one IronPython protocol per entry of the resource type TResource (entry name -> code), the way
        /// ProtocolList.CreateFromResource does, for the Ares product class. Entries failing nameFilter are left out;
        /// classNameTransform turns an entry name into the protocol name; the display name is displayName when given,
        /// else displayFormat applied to the name; the description is displayDescription applied to category and name.
        /// </summary>
        public static IProtocolList CreateProtocolsFromResourceType<TResource>(ProtocolAttributes attributes, string category,
            Func<string, bool> nameFilter = null, Func<string, string> classNameTransform = null,
            string displayFormat = "{0}", string displayDescription = "Maxwell {0} Protocol: {1}", string displayName = null)
        {
            var result = new ProtocolList();

            foreach (var entry in ResourceUtils.GetAllStringValuesIn(typeof(TResource)).OrderBy(e => e.Key))
            {
                if (nameFilter != null && !nameFilter(entry.Key))
                    continue;

                var name = classNameTransform == null ? entry.Key : classNameTransform(entry.Key);
                var supported = new Valvabex.Metadata.IdentifiableList();
                supported.Add(GuidFactory.FromString(typeof(IProductList), AresProducts.TemplateName48));

                var protocol = ProtocolFactory.GetFromCode(
                    Name: name,
                    DisplayName: displayName ?? string.Format(displayFormat ?? "{0}", name),
                    Description: string.Format(displayDescription ?? "{0} Protocol: {1}", category, name),
                    Code: entry.Value,
                    CodeType: ProtocolType.IronPython,
                    SupportedIDList: supported,
                    Attributes: attributes);

                protocol.MetaData.Versioning.SupportedBaselineVersion = new Valvabex.Generics.Attributes.SupportedVersion(false);
                result.Add(protocol);
            }

            return result;
        }
    }
}
