using Valvabex.Generics.Attributes;
using System;

namespace Valvabex.Generics.Business
{
    // Teaches the ParameterList class about the required keys and their associated value types
    [Contains(Key = "WorkflowAccelerationFactor", Type = typeof(Int32), Optional = true)]
    public class WorkflowParameters : ParameterList
    {
        public WorkflowParameters()
        {
            // Default acceleration factor, may be overridden by configuration
            Add(
                new Parameter()
                {
                    Name = "WorkflowAccelerationFactor",
                    Value = 1
                }
            );
            // Configuration runs after the default is added, so a configured value replaces the
            // default of 1.
            Configuration.Retrieve(this);
            Validate();
        }
    }
}
