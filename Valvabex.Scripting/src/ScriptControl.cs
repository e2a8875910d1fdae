using Valvabex.Generics.Business;
using Valvabex.Generics.Extensions;

namespace Valvabex.Scripting
{
    /// <summary>
    /// This control structure parallels the functionalilty in WorkflowControl, but replaces the lock mechanism with a more
    /// dyanmic, scriptable set of hooks.
    /// </summary>
    public class ScriptControl : WorkflowControl
    {
        /// <summary>
        /// Same control as WorkflowControl, except that an abort check throws at once.
        /// </summary>
        internal ScriptControl(IScriptEvents ScriptEvents, IProfiler ScriptProfiler)
            : base(ScriptEvents, ScriptProfiler)
        { }

        public override void AssertAbort()
        {
            // Throws unconditionally whenever it is called, rethrowing AbortSource.
            throw this.AbortSource;
        }
    }
}
