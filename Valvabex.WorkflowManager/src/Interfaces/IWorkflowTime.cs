/*
 * Joins IProgress and IIdentifiableName contracts with a settable TimeSpan Duration.
 */
using System;
using Valvabex.Generics;
using Valvabex.WorkflowManager.Interfaces;

namespace Valvabex.WorkflowManager.Interfaces
{
    public interface IWorkflowTime : IProgress, IIdentifiableName
    {
        TimeSpan Duration { get; set; }
    }
}
