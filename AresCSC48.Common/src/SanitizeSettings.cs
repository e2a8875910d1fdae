/*
 * Serializable sanitization settings: whether to sanitize after each extraction and at startup or
 * self test, and how many minutes the default, startup and after-extraction treatment
 * sanitizations run. ToAuditString writes every setting as localized label=value pairs.
 */
namespace Valvabex.Instruments.Ares
{
    using System;
    using System.Runtime.Serialization;
    using System.Text;
    using Properties;
    using Valvabex.Generics;

    [DataContract]
    public class SanitizeSettings : IIdentifiable
    {
        [DataMember]
        public bool SanitizeAfterExtraction { get; set; }

        /// <summary>
        /// true to sanitize when the instrument application is started or after a self test.
        /// </summary>
        [DataMember]
        public bool SanitizeDuringSelfTest { get; set; }

        /// <summary>
        /// Appears in the audit text under the default sanitization time label. It is separate from
        /// SanitizationTreatmentTimeInMinutes, which appears under the after-extraction label.
        /// </summary>
        [DataMember]
        public int SanitizationTimeInMinutes { get; set; }

        [DataMember]
        public int StartupSanitizationTimeInMinutes { get; set; }

        [DataMember]
        public int SanitizationTreatmentTimeInMinutes { get; set; } // actual time sanitizer must be on for after-extraction sanitization

        #region IIdentifiable Members

        [DataMember]
        public Guid ID { get; set; }

        #endregion

        /// <summary>
        /// Pairs are separated by ", " and there is no separator after the last one. Booleans print
        /// as True or False and minutes as plain integers, for example "&lt;default label&gt;=30,
        /// &lt;after-extraction label&gt;=True, ...".
        /// </summary>
        public string ToAuditString()
        {
            StringBuilder output = new StringBuilder();
                output.Append(ResourcesAresCommon.DefaultSanitizationTime + "=");
                output.Append(SanitizationTimeInMinutes + ", ");
                output.Append(ResourcesAresCommon.SanitizeAfterExtraction + "=");
                output.Append(SanitizeAfterExtraction.ToString() + ", ");
                output.Append(ResourcesAresCommon.SanitizeAfterStartup + "=");
                output.Append(SanitizeDuringSelfTest.ToString() + ", ");
                output.Append(ResourcesAresCommon.StartupSanitizationTime + "=");
                output.Append(StartupSanitizationTimeInMinutes + ", ");
                output.Append(ResourcesAresCommon.AfterExtractionSanitizationTime + "=");
                output.Append(SanitizationTreatmentTimeInMinutes);
                return output.ToString();
        }
    }
}
