/*
 * Scope helpers shared by parameter and variable loading.
 */
using Microsoft.Scripting.Hosting;

namespace Valvabex.Scripting
{
    internal static class ScriptUtils
    {
        public static void AddToScope(ScriptScope Scope, string Name, object Value, bool SkipExisting)
        {
            // An existing name is either left untouched or removed and set again, depending on
            // SkipExisting.
            if (Scope.ContainsVariable(Name))
            {
                if (SkipExisting)
                    return;

                Scope.RemoveVariable(Name);
            }
            Scope.SetVariable(Name, Value);
        }

        public static object GetFromScope(ScriptScope Scope, string Name)
        {
            object Retrieved;
            // Returns null when the name is missing, since the out value is left at its default.
            Scope.TryGetVariable(Name, out Retrieved);
            return Retrieved;
        }
    }
}
