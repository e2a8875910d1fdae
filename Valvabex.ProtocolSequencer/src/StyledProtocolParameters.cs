/*
 * A parameter list that exposes four optional entries as typed properties: a docs Guid and three
 * exporter names. Each getter first checks that its key is present and reads the stored parameter
 * only then. Each setter writes through AddAsParameter under the same key string.
 */
#region Using Directives

using System;
using Valvabex.Generics;
using Valvabex.Generics.Attributes;
using System.Runtime.Serialization;

#endregion

namespace Valvabex.Protocols.Sequencer
{
    #region Attribute(s)

    #endregion

    /// <summary>
    /// The Contains attributes list the same four keys and types that the properties use, each
    /// marked optional. A key renamed in a property must be renamed here as well.
    /// </summary>
    [CollectionDataContract(Namespace = ""),
     Contains(Key = "ProtocolDocsID", Type = typeof(Guid), Optional = true),
     Contains(Key = "ProtocolExporterName", Type = typeof(string), Optional = true),
     Contains(Key = "ProtocolExporterTemplateName", Type = typeof(string), Optional = true),
     Contains(Key = "ProtocolExporterTemplateLayoutName", Type = typeof(string), Optional = true)]
    public class StyledProtocolParameters : ParameterList
    {
        /// <summary>
        /// Every accessor reads a key that may be missing: the Guid falls back to Empty and the
        /// strings to null. The setters store under the same keys.
        /// </summary>
        public Guid DocsID
        {
            get
            {
                // The presence check means the indexer is only read for a key that exists. A list
                // with none of the keys yields Guid.Empty and three nulls.
                if (!this.ContainsKey("ProtocolDocsID"))
                {
                    return Guid.Empty;
                }
                return (this["ProtocolDocsID"] as IParameter).AsValueTypeOf<Guid>();
            }
            set
            {
                // Stores under the key the getter reads, so a value set here is what DocsID
                // returns afterwards.
                AddAsParameter("ProtocolDocsID", value);
            }
        }

        public string ExporterName
        {
            get
            {
                if (!this.ContainsKey("ProtocolExporterName"))
                {
                    return null;
                }
                // Reads the stored parameter back as a string with AsString.
                return (this["ProtocolExporterName"] as IParameter).AsString;
            }
            set
            {
                AddAsParameter("ProtocolExporterName", value);
            }
        }

        public string ExporterTemplateName
        {
            get
            {
                if (!this.ContainsKey("ProtocolExporterTemplateName"))
                {
                    return null;
                }
                return (this["ProtocolExporterTemplateName"] as IParameter).AsString;
            }
            set
            {
                AddAsParameter("ProtocolExporterTemplateName", value);
            }
        }

        public string ExporterTemplateLayoutName
        {
            get
            {
                if (!this.ContainsKey("ProtocolExporterTemplateLayoutName"))
                {
                    return null;
                }
                return (this["ProtocolExporterTemplateLayoutName"] as IParameter).AsString;
            }
            set
            {
                AddAsParameter("ProtocolExporterTemplateLayoutName", value);
            }
        }
    }
}
