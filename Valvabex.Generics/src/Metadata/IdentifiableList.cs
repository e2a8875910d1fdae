using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Valvabex.Metadata
{
    /// <summary>A list of IDs (types, parents, supported products).</summary>
    [CollectionDataContract(Namespace = "")]
    public class IdentifiableList : List<Guid>
    {
    }
}
