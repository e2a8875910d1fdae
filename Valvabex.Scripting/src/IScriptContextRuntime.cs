/*
 * Surface given to running scripts: event publishing, workflow control, instrument and product
 * objects, and running a named dependency.
 */
using Valvabex.Generics;
using Valvabex.Generics.Business;

namespace Valvabex.Scripting
{
    public interface IScriptContextRuntime : IValidate
    {
        IScriptEventsRuntime Events { get; }

        IWorkflowControl Control { get; }

        object Instrument { get; }

        object Product { get; }

        VariableList Execute(string Name);
    }
}
