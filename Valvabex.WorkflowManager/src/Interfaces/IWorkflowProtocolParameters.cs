/*
 * Parameter set for one protocol run that adds the result IDs and name, the exporter ID, its
 * context and path, and a string array of shared runtime parameters.
 */
using System;
using Valvabex.Generics;

namespace Valvabex.WorkflowManager.Interfaces
{
    public interface IWorkflowProtocolParameters : IParameters
    {
        Guid ResultID { get; set; }
        Guid ResultContextID { get; set; }
        string ResultName { get; set; }
        Guid ExporterID { get; set; }
        Guid ExportContextID { get; set; }
        string ExportPath { get; set; }
        string[] SharedRuntimeParameters { get; set; }
    }
}
