/*
 * Gives a typed view of a ParameterList for workflow protocol settings, where each property reads
 * or writes one named entry. The getters return a default when the entry is missing: Guid.Empty,
 * null or an empty array. The setters store values through AddAsParameter. The class attributes
 * declare each key and its type, and mark ExportPath, ExportContextID and SharedRuntimeParameters
 * as optional.
 */
using System;
using System.Runtime.Serialization;
using System.IO;
using Valvabex.Generics;
using Valvabex.Generics.Attributes;
using Valvabex.Generics.Exceptions;
using Valvabex.WorkflowManager.Interfaces;

namespace Valvabex.WorkflowManager
{
    [CollectionDataContract(Namespace = "")]
    [Contains(Type=typeof(Guid), Key="ResultID")]
    [Contains(Type=typeof(Guid), Key="ResultContextID")]
    [Contains(Type=typeof(String), Key="ResultName")]
    [Contains(Type=typeof(Guid), Key="ExporterID")]
    [Contains(Type=typeof(String), Key="ExportPath", Optional = true)]
    [Contains(Type=typeof(Guid), Key="ExportContextID", Optional = true)]
    [Contains(Type=typeof(String[]), Key="SharedRuntimeParameters", Optional = true)]
    public class WorkflowProtocolParameters : ParameterList, IWorkflowProtocolParameters
    {
        #region IWorkflowProtocolParameters

        public Guid ResultID 
        { 
            get
            {
                IParameter param;
                // Guid.Empty when missing; the invoker reads Empty as "keep the manager's result
                // ID".
                if (!TryGetValue("ResultID", out param)) return Guid.Empty;
                return param.AsValueTypeOf<Guid>();
            }
            set
            {
                AddAsParameter("ResultID", value);
            }
        }

        public Guid ResultContextID
        { 
            get
            {
                IParameter param;
                // Becomes the parent ID of the automatically stored result.
                if (!TryGetValue("ResultContextID", out param)) return Guid.Empty;
                return param.AsValueTypeOf<Guid>();
            }
            set
            {
                AddAsParameter("ResultContextID", value);
            }
        }

        public String ResultName
        {
            get
            {
                IParameter param;
                if (!TryGetValue("ResultName", out param)) return null;
                return param.AsString;
            }
            set
            {
                AddAsParameter("ResultName", value);
            }
        }

        public Guid ExporterID
        { 
            get
            {
                IParameter param;
                // The invoker requires this to be non-empty when AutoExport is set.
                if (!TryGetValue("ExporterID", out param)) return Guid.Empty;
                return param.AsValueTypeOf<Guid>();
            }
            set
            {
                AddAsParameter("ExporterID", value);
            }
        }

        public String ExportPath
        {
            get
            {
                IParameter param;
                if (!TryGetValue("ExportPath", out param)) return null;
                return param.AsString;
            }
            set
            {
                // Stores the absolute form, resolved against the working directory at the time of
                // setting: "out" under a working directory "C:\data" is stored as "C:\data\out". A
                // null value throws.
                AddAsParameter("ExportPath", Path.GetFullPath(value));
            }
        }

        public Guid ExportContextID
        { 
            get
            {
                IParameter param;
                // Guid.Empty makes the invoker skip storing the export.
                if (!TryGetValue("ExportContextID", out param)) return Guid.Empty;
                return param.AsValueTypeOf<Guid>();
            }
            set
            {
                AddAsParameter("ExportContextID", value);
            }
        }

        public String[] SharedRuntimeParameters
        { 
            get
            {
                IParameter param;
                // A new empty array is returned on each call when the entry is missing, never
                // null.
                if (!TryGetValue("SharedRuntimeParameters", out param)) return new String[] {};
                return param.AsTypeOf<String[]>();
            }
            set
            {
                AddAsParameter("SharedRuntimeParameters", value);
            }
        }

        #endregion
    }
}
