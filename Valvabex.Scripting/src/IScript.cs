/*
 * Contract for a hosted DLR script: the runtime setup, runtime, engine and scope it runs in, plus
 * its context, parameters and named dependencies.
 */
using Valvabex.Generics;
using Microsoft.Scripting.Hosting;

namespace Valvabex.Scripting
{
    public interface IScript : IExecutable, ICompilable, IIdentifiable, IValidate, ICodeContainer
    {
        ScriptRuntimeSetup Setup { get; }
        ScriptRuntime Runtime { get; }
        ScriptEngine Engine { get; }
        ScriptScope Scope { get; }
        ScriptContext Context { get; set; }
        ScriptParameters Parameters { get; }
        ScriptCollectionByName DependencyList { get; }
    }
}
