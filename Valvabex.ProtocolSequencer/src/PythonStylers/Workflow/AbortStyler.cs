/*
 * A styler that returns one fixed Python abort-call line with a trailing newline, whatever element
 * it is given. Its ID is built from the base styler type and its default name, so it is the same
 * on every run.
 */
#region Using directives

using System;
using Valvabex.Protocols.Sequencer;
using Valvabex.Generics;

#endregion

namespace Valvabex.Protocols.Sequencer.PythonStylers.Workflow
{
    /// <summary>
    /// Sends back 'Runtime.Control.Abort()' native command string. No need for parameters.
    /// </summary>
    public class AbortStyler : PythonStyler
    {
        #region IProtocolElementStyler Members

        public AbortStyler()
            : base()
        {
            Name = ProtocolStylerDefaults.Workflow.Abort.Name;
            ID = Valvabex.Generics.GuidFactory.FromString(typeof(ProtocolElementStyler), Name);
        }

        public override string Style(IProtocolElement ToStyle)
        {
            // This checks only the styler's own ID and owning registry. The element and its
            // parameters are never read.
            Validate();
            return "Runtime.Control.Abort()" + Environment.NewLine;
        }
        #endregion
    }
}
