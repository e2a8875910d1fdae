using System;
using System.Runtime.Serialization;

namespace Valvabex.Generics.Imaging.Config
{
    /// <summary>
    /// Filter and capture parameters: the generic parameter list under the name the imaging code uses.
    /// </summary>
    [Serializable]
    [CollectionDataContract(Namespace = "")]
    public class ParameterList : Valvabex.Generics.ParameterList
    {
        public ParameterList() { }

        protected ParameterList(SerializationInfo Info, StreamingContext Context) : base(Info, Context) { }
    }
}
