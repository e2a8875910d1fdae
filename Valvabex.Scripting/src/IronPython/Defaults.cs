/*
 * Supplies a newly constructed parameter set for IronPython scripts on each call.
 */
namespace Valvabex.Scripting.IronPython
{
    public static class Defaults
    {
        public static ScriptParameters GetScriptParameters()
        {
            return new ScriptParameters();
        }
    }
}
