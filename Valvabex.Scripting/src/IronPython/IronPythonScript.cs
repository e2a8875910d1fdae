/*
 * IronPython version of Script. The engine is the Python engine for this instance's runtime, and
 * the setup is a fresh Python runtime setup that the base constructor reads once. Assigned code
 * gets an import header, rendered from an optional 'Imports' parameter, placed in front of it.
 */
using System;
using System.Linq;
using System.Text;

using Valvabex.Scripting.IronPython.Rendering;
using Valvabex.Generics.Business;

using IronPython.Hosting;
using Microsoft.Scripting.Hosting;

using Valvabex.Generics;

namespace Valvabex.Scripting.IronPython
{
    public class IronPythonScript : Script
    {
        protected IronPythonScriptFactory ScriptFactory = new IronPythonScriptFactory();

        public IronPythonScript(ScriptParameters Params, IProfiler Profiler)
            : base(Params, Profiler)
        {
        }

        public IronPythonScript(IProfiler Profiler)
            : base(new ScriptParameters(), Profiler)
        {
        }

        public override ScriptEngine Engine
        {
            get { return Python.GetEngine(this.Runtime); }
        }

        public override ScriptRuntimeSetup Setup
        {
            get { return Python.CreateRuntimeSetup(null); }
        }

        protected override string ApplyCodeValidationAndRenderingAutomata(string Code)
        {
            try
            {
                StringBuilder ToReturn = new StringBuilder();
                IParameter ParameterImports;

                // 'Imports' must hold a string array; the stored code is the rendered header, then
                // a newline, then the code as assigned.
                if (Parameters.TryGetValue("Imports", out ParameterImports))
                    ToReturn.Append(ScriptFactory.Render("Imports", (string[])ParameterImports.Value));

                ToReturn.Append(Environment.NewLine);
                ToReturn.Append(Code);
            
                return ToReturn.ToString();
            }
            catch (Exception Exc)
            {
                // Any rendering failure, including an 'Imports' value of the wrong type, is logged
                // and the code is kept unrendered.
                Logger.Error("Code Rendering Error", Exc);
                return Code;
            }
        }
    }
}
