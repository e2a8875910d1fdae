/*
 * Pairs a session's managed product with its communication channel, requires the product to be
 * present and valid, and renders both parts as short text.
 */
using System.Runtime.Serialization;
using System.Text;
using Valvabex.Communication;
using Valvabex.Generics;
using Valvabex.Products;

namespace Valvabex.Sessions
{
    [DataContract(Namespace = "")]
    [KnownType(typeof(Product))]
    public class SessionProperties : IValidate
    {
        [DataMember]
        public IProduct ManagedProduct { get; set; }

        /// <summary>
        /// This is not a data member, so serialization leaves it out; only code in this assembly
        /// can set it.
        /// </summary>
        public Channel CommunicationChannel { get; internal set; }

        public void Validate()
        {
            Validations.NotNull(ManagedProduct, "ManagedProduct");
            ManagedProduct.Validate();
        }

        public override string ToString()
        {
            var sb = new StringBuilder();

            if (ManagedProduct != null)
                sb.AppendFormat(" '{0}' ({1})", ManagedProduct.Name, ManagedProduct.ID);

            if (CommunicationChannel != null)
                sb.AppendFormat(" {0}", CommunicationChannel.Name);

            // Trim drops the leading space each part begins with. With neither part set the result
            // is empty; with only a channel named COM3 it is "COM3".
            return sb.ToString().Trim();
        }
    }
}
