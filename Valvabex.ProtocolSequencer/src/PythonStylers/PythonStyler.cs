#region Using directives

using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Valvabex.Generics;

#endregion

namespace Valvabex.Protocols.Sequencer.PythonStylers
{
    /// <summary>
    /// Base for the Python stylers: indentation is one space per depth level.
    /// </summary>
    public abstract class PythonStyler : ProtocolElementStyler
    {
        /// <summary>
        /// Given a token (a word, a sentence) indent it
        /// </summary>
        protected virtual string Format(string ToFormat, int Depth = 0)
        {
            Validations.NotNull(ToFormat, "ToFormat");
            // Example: depth 2 and "x=1" give "  x=1".
            return new string(' ', Depth) + ToFormat;
        }

        /// <summary>
        /// Given a elements list styles it. A good elements list is one can be reduced to a single line of the output source code.
        /// </summary>
        /// <param name="elemList"></param>
        /// <returns></returns>
        protected virtual string StyleList(List<IProtocolElement> elemList)
        {
            StringBuilder _elemList = new StringBuilder();
            foreach (var elem in elemList)
            {
                string _elem = Registry.Style(elem);
                if (!string.IsNullOrWhiteSpace(_elem))
                {
                    foreach (string _l in _elem.Split(new string[] { Environment.NewLine }, StringSplitOptions.RemoveEmptyEntries))
                    {
                        _elemList.Append(Format(_l, elem.Depth) + Environment.NewLine);
                    }
                }
            }
            return _elemList.ToString();
        }
    }
}
