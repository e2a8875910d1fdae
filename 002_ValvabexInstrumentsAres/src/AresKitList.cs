/*
 * List of AresKit records serialized as a collection data contract.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Valvabex.Instruments.Ares
{
    [CollectionDataContract]
    public class AresKitList : List<AresKit>
    {

    }
}
