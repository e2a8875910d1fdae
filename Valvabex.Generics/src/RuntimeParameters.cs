using System;
using System.Runtime.Serialization;

namespace Valvabex.Generics
{
    /// <summary>
    /// Parameters set while running (as opposed to configured defaults).
    /// </summary>
    [Serializable]
    [CollectionDataContract(Namespace = "")]
    public class RuntimeParameters : ParameterList
    {
        public RuntimeParameters() { }

        protected RuntimeParameters(SerializationInfo Info, StreamingContext Context) : base(Info, Context) { }
    }
}
