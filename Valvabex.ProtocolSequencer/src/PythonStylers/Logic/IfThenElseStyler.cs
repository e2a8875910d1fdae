/*
 * Styles an if/then/else element as a Python if block. The condition is styled through the
 * registry and placed after "if", and the Then list follows through StyleList. An else block is
 * added only when Else has at least one element.
 */
using System.Text;
using Valvabex.Generics;

namespace Valvabex.Protocols.Sequencer.PythonStylers.Logic
{
    public class IfThenElseStyler : PythonStyler
    {
    	public IfThenElseStyler()
        {
            Name = ProtocolStylerDefaults.Logic.If.Name;
            ID = GuidFactory.FromString(typeof(ProtocolElementStyler), Name);
        }
        public override string Style(IProtocolElement ToStyle)
        {
            Validate();
            Validations.NotNull(Registry.Engine, "Styler requires styler engine");
            Validations.NotNull(ToStyle, "ToStyle").Validate();
            var element = Validations.NotNull(ToStyle as IProtocolElementIfThenElse, "ToStyle");
            var sb = new StringBuilder();
            // The condition text comes from the registry, so a comparison of x above 5 gives the
            // header if ((x) > (5)):.
            sb.AppendLine(string.Format("if {0}:", Registry.Style(element.Conditional)));
            sb.Append(StyleList(element.Then));
            if (element.Else != null && element.Else.Count > 0)
    		{
                sb.AppendLine("else:");
                sb.Append(StyleList(element.Else));
    		}
            return sb.ToString();
        }
    }
}
