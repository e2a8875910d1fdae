/*
 * List of AresKit entries that serializes as a data-contract collection.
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
