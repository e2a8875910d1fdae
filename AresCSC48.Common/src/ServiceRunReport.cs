/*
 * A serializable report for service and system protocol runs, built from run info, system info, an
 * optional checklist and optional parameters. Computed, non-serialized properties choose the title
 * from the run's SystemProtocol flag, decide from a ShowSignature parameter whether signature
 * lines appear, and filter the parameters to display.
 */
namespace Valvabex.Instruments.Ares
{
    using System;
    using System.Linq;
    using System.Runtime.Serialization;
    using System.Collections.Generic;

    using ClientCore;
    using Generics;
    using Generics.Business;
    using Protocols;
    using Properties;

    /// <summary>
    /// Print for system service runs.
    /// </summary>
    [DataContract]
    public class ServiceRunReport : IIdentifiableName
    {
        public ServiceRunReport(ProtocolRunInfo runInfo, SystemInfo systemInfo, ChecklistItem[] checklist = null, ParameterList parameters = null)
        {
            Validations.NotNull(runInfo, "runInfo");
            RunInfo = runInfo;
            // A null parameter list is replaced by an empty one. After deserialization or
            // reassignment, Parameters can still be null, and ParameterValues does not check for
            // that.
            Parameters = parameters ?? new ParameterList();

            // identifiable properties
            ID = Guid.NewGuid();
            Name = runInfo.ProtocolDisplayName;
            SystemInfo = systemInfo;
            Checklist = checklist;
        }

        /// <summary>
        /// True to show the signature lines.
        /// </summary>
        public bool ShowSignatureLine
        {
            get
            {
                // The result is false when there is no parameter list or no "ShowSignature" entry.
                // Otherwise the entry's AsBoolean value decides.
                if (null == Parameters) return false;

                bool toReturn = false;
                IParameter signatureParam;
                if (Parameters.TryGetValue("ShowSignature", out signatureParam))
                {
                    toReturn = signatureParam.AsBoolean;
                }

                return toReturn;
            }
        }

        /// <summary>
        /// Get an enumeration of the parameters that will be displayed with data.
        /// Currently Files are excluded.
        /// </summary>
        public IEnumerable<IParameter> ParameterValues
        {
            get
            {
                // Attributes are compared for equality, so only parameters whose Attributes are
                // exactly File are left out.
                return Parameters.Values.Where(p => p.Attributes != ParameterAttributes.File);
            }
        }

        /// <summary>
        /// Title of the report.
        /// </summary>
        public string ReportTitle
        {
            get
            {
                return RunInfo.Attributes.HasFlag(ProtocolAttributes.SystemProtocol) 
                    ? ResourcesAresCommon.SystemReportTitle
                    : ResourcesAresCommon.ServiceReportTitle;
            }
        }

        #region IIdentifiableName Members

        [DataMember]
        public Guid ID { get; set; }

        [DataMember]
        public string Name { get; set; }

        #endregion

        [DataMember]
        public SystemInfo SystemInfo { get; set; }

        [DataMember]
        public ProtocolRunInfo RunInfo { get; set; }

        [DataMember]
        public ParameterList Parameters { get; set; }

        [DataMember]
        public ChecklistItem[] Checklist { get; set; }
    }
}
