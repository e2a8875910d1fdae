/*
 * Repeatable, inherited class attribute that carries a Guid identifier as a data member; the
 * setter passes each value through NotEmptyGuid before storing it.
 */
using System;
using System.Runtime.Serialization;
namespace Valvabex.Generics.Attributes
{
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true, Inherited = true)]
    [DataContract(Namespace = "")]
    public class SupportedID : Attribute, IIdentifiable
    {
        private Guid m_ID = Guid.Empty;
        [DataMember]
        public Guid ID {
            get { return m_ID; }
            set { m_ID = value.NotEmptyGuid("ID"); }
        }
    }
}
