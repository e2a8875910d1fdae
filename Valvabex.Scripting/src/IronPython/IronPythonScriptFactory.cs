/*
 * Formatting factory with the Imports renderer registered, which IronPythonScript uses to build
 * import headers; a registration failure is silently ignored.
 */
using Valvabex.Scripting.IronPython.Rendering;
using Valvabex.Generics.Formatting;

namespace Valvabex.Scripting.IronPython
{
    public class IronPythonScriptFactory : StringFormattingFactory
    {
        public IronPythonScriptFactory()
        {
            try {
                RegisterRenderer(new Imports());
            }
            catch { }
        }
    }
}
