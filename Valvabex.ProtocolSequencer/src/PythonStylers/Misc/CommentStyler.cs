/*
 * Writes a comment element's text as Python comment lines that start with "# ", with a newline
 * after the last line.
 */
using System;
using Valvabex.Generics;

namespace Valvabex.Protocols.Sequencer.PythonStylers.Misc
{
    public class CommentStyler : PythonStyler
    {
    	public CommentStyler()
        {
            Name = ProtocolStylerDefaults.Misc.Comment.Name;
            ID = GuidFactory.FromString(typeof(ProtocolElementStyler), Name);
        }
        public override string Style(IProtocolElement ToStyle)
        {
            Validate();
            Validations.NotNull(ToStyle, "ToStyle").Validate();
            IParameter comment;
            Validations.IsTrue(ToStyle.Parameters.TryGetValue(ProtocolStylerDefaults.Misc.Comment.Value, out comment), ProtocolStylerDefaults.Misc.Comment.Value);
            // Each line of the text gets its own "# ", so no line is left
            // uncommented.
            string text = comment.AsString.Replace("\r\n", "\n").Replace("\r", "\n").Replace("\n", Environment.NewLine + "# ");
            // The replacement only adds a prefix after each break, so the first line gets its "# "
            // here. Line breaks are turned into \n first so that \r\n counts as one break:
            // "a\r\nb" gives "# a", a newline, "# b" and a newline. A trailing break leaves a last
            // line that holds only "# ".
            return "# " + text + Environment.NewLine;
        }
    }
}
