/*
 * Renderer registered under its class name, "Imports", which is the key IronPythonScript renders
 * with; it turns one module name into two Python lines.
 */
using System;
using System.Linq;
using System.Text;

using Valvabex.Generics.Formatting;
using Valvabex.Generics.Extensions;

using Microsoft.Scripting.Hosting;

namespace Valvabex.Scripting.IronPython.Rendering
{
    class Imports : StringFormatterBase
    {
        #region IStringRenderer Members

        /// <summary>
        /// For "System" it yields "import System" and "from System import *", each ended by a
        /// newline, so the script can use both the module and its public names.
        /// </summary>
        public override string Format(string Argument)
        {
            StringBuilder ToReturn = new StringBuilder();

            ToReturn.AppendFormat("import {0}", Argument);
            ToReturn.Append(Environment.NewLine);

            ToReturn.AppendFormat("from {0} import *", Argument);
            ToReturn.Append(Environment.NewLine);

            return ToReturn.ToString();
        }

        public override string Name
        {
            get { return this.GetType().Name; }
        }

        #endregion
    }
}
