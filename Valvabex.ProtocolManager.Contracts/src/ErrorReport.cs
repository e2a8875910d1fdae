/*
 * Carries an exception's metadata and message as serializable data. The Exception constructor
 * rejects null through Validations.NotNull and fills only MetaData and Message, so ID and Name
 * stay at their defaults until set.
 */
using System;
using System.Runtime.Serialization;
using Valvabex.Generics;
using Valvabex.Generics.Exceptions;

namespace Valvabex.ProtocolManager.Contracts
{
    [DataContract(Namespace = "")]
    public class ErrorReport : IIdentifiableName
    {
        public ErrorReport() { }
        public ErrorReport(Exception Error)
        {
            Validations.NotNull(Error, "Error");
            this.MetaData = new ExceptionMetaData(Error);
            this.Message = Error.Message;
        }

        [DataMember]
        public ExceptionMetaData MetaData { get; set; }

        [DataMember]
        public Guid ID { get; set; }

        [DataMember]
        public string Name { get; set; }

        /// <summary>
        /// Not required, so data without a message still deserializes.
        /// </summary>
        [DataMember(IsRequired = false)]
        public string Message { get; set; }
    }
}
