/*
 * Styles a while-loop element as a Python while header whose condition is styled through the
 * registry, followed by the body from StyleList.
 */
using System.Text;
using Valvabex.Generics;

namespace Valvabex.Protocols.Sequencer.PythonStylers.Sequence
{
    public class WhileLoopStyler : PythonStyler
    {
    	public WhileLoopStyler()
        {
            Name = ProtocolStylerDefaults.Sequence.WhileLoop.Name;
            ID = GuidFactory.FromString(typeof(ProtocolElementStyler), Name);
        }
        public override string Style(IProtocolElement ToStyle)
        {
            Validate();
            Validations.NotNull(Registry.Engine, "Styler requires styler engine");
            Validations.NotNull(ToStyle, "ToStyle").Validate();
            var element = Validations.NotNull(ToStyle as IProtocolElementSequenceWhileLoop, "ToStyle");
            // The condition must be boolean logic or a comparison, and a null or any other element
            // fails this check. A comparison of i below 3 gives while ((i) < (3)):.
            Validations.IsTrue(element.Conditional is IProtocolElementBooleanLogic || element.Conditional is IProtocolElementConditional, "Invalid conditional");
            var sb = new StringBuilder();
            sb.AppendLine(string.Format("while {0}:", Registry.Style(element.Conditional)));
            sb.Append(StyleList(element.Elements));
            return sb.ToString();
        }
    }
}
