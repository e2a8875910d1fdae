/*
 * Holds export path settings and an identifier as a data contract with an empty namespace, so
 * DataContractSerializer writes each DataMember property without a namespace qualifier.
 */
using System;
using Valvabex.Generics;
using System.Runtime.Serialization;
namespace Valvabex.Generics.Exports
{
    [DataContract(Namespace = "")]
    public class ExportSettings : IExportSettings
    {
        #region IExportSettings Members
        [DataMember]
        public String AutoExportPath { get; set; }
        [DataMember]
        public String ExportPath { get; set; }
        #endregion
        #region IIdentifiable Members
        [DataMember]
        public Guid ID { get; set; }
        #endregion

        [DataMember]
        public String LastBrowsedExportPath { get; set; }
        [DataMember]
        public String LogsExportPath { get; set; }
    }
}
