/*
 * Serializable product metadata holding a single Versioning value, which is created with the
 * object so it starts non-null.
 */
using System.Runtime.Serialization;

namespace Valvabex.Metadata
{
    [DataContract(Namespace="Metadata")]
    public class Product
    {
        [DataMember]
        public Versioning Versioning { get { return m_Versioning; } set { m_Versioning = value; } }

        #region private
        private Versioning m_Versioning = new Versioning();

        #endregion
    }
}
