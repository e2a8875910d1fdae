#region Using Directives

using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Valvabex.Generics;

#endregion

namespace Valvabex.Protocols.Sequencer.PythonStylers.Workflow
{
    /// <summary>
    /// Implements an event wait background task for a set of messages.
    /// Uses Parameter "WaitOn" which must be of type: string[]
    /// Optional: "WaitReply" is a string parameters to hold a unique, indentifiable return name.
    /// If provided, will optionally define a wait message and the reply name in a pair of strings
    /// A reply name is needed so that a programmer can store the reply in some semi-meaningful way.
    /// </summary>
    public class WaitStyler : PythonStyler
    {
        public WaitStyler() : base() 
        {
            Name = ProtocolStylerDefaults.Workflow.Wait.Name;
            ID = Valvabex.Generics.GuidFactory.FromString(typeof(ProtocolElementStyler), Name);
        }

        #region IProtocolElementStyler Members

        // Inserts the wip message if one is provided
        // Returns a working string.
        public override string Style(IProtocolElement ToStyle)
        {
            Validate();

            Validations.NotNull(ToStyle, "ToStyle").Validate();

            IParameter _waitOn;
            Validations.IsTrue(ToStyle.Parameters.TryGetValue(ProtocolStylerDefaults.Workflow.Wait.Value, out _waitOn), ProtocolStylerDefaults.Workflow.Wait.Value);
            IParameter _waitReply;
            // WaitReply is required, even though the summary calls it optional.
            Validations.IsTrue(ToStyle.Parameters.TryGetValue(ProtocolStylerDefaults.Workflow.Wait.Reply, out _waitReply), ProtocolStylerDefaults.Workflow.Wait.Reply);

            StringBuilder _styled = new StringBuilder();

            // Put up an optional wait message message
            IParameter _msg;
            if (ToStyle.Parameters.TryGetValue(ProtocolStylerDefaults.Workflow.Wait.Prompt, out _msg) && !string.IsNullOrWhiteSpace(_msg.AsString))
            {
                // The prompt message is styled through the registry and placed before the wait
                // call.
                _styled.Append(Registry.Style(ProtocolElementFactory.Events.CreateEventMessage(_msg.AsString)));
            }

            // Start wait
            string varName = _waitReply.AsString;
            // The reply name is written directly into the code as an assignment target, so it must
            // pass the identifier check first.
            Validations.IsTrue(IsReplyName(varName), ProtocolStylerDefaults.Workflow.Wait.Reply);
            _styled.Append(varName + " = Runtime.Control.WaitForMessages([");

            string[] _waitOns = _waitOn.AsTypeOf<string[]>();
            // There must be at least one message; this also makes sure the trailing-comma removal
            // below finds a comma to remove.
            Validations.IsTrue(_waitOns.Length > 0, ProtocolStylerDefaults.Workflow.Wait.Value, false);

            foreach (string _w in _waitOns)
            {
                // Each name goes into a triple-quoted literal with backslashes and quotes escaped.
                // Example: a"b becomes """a\"b""".
                _styled.AppendFormat("\"\"\"{0}\"\"\",", EscapeLiteral(_w));
            }
            // Drops the last comma. Example: ["""A""","""B""",] becomes ["""A""","""B"""].
            _styled.Remove(_styled.Length - 1, 1);
            _styled.Append("])" + Environment.NewLine);

            return _styled.ToString();
        }

        private static string EscapeLiteral(string value)
        {
            return (value ?? string.Empty).Replace("\\", "\\\\").Replace("\"", "\\\"");
        }

        /// <summary>
        /// Accepts dotted names whose parts are made of letters, digits and underscores and do not
        /// start with a digit. Example: "a.b_1" passes; "a..b" and "1x" fail.
        /// </summary>
        private static bool IsReplyName(string name)
        {
            if (string.IsNullOrEmpty(name))
            {
                return false;
            }
            foreach (string part in name.Split('.'))
            {
                if (part.Length == 0 || char.IsDigit(part[0]) || !part.All(c => char.IsLetterOrDigit(c) || c == '_'))
                {
                    return false;
                }
            }
            return true;
        }
        #endregion
    }
}
