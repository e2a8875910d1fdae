/*
 * Styles a comparison element as a parenthesized Python comparison. The two operand strings come
 * from the Op1 and Op2 parameter keys, and the operator comes from ComparisonType. Each operand
 * and the whole comparison are wrapped in parentheses, so the text can be placed inside the if,
 * while or boolean expressions of the other stylers without the operator precedence changing its
 * meaning.
 */
using System;
using System.Text;
using Valvabex.Generics;

namespace Valvabex.Protocols.Sequencer.PythonStylers.Logic
{
    public class ConditionalStyler : PythonStyler
    {
    	public ConditionalStyler()
        {
            Name = ProtocolStylerDefaults.Logic.Conditional.Name;
            ID = GuidFactory.FromString(typeof(ProtocolElementStyler), Name);
    		Attributes = ProtocolElementStylerAttributes.None;
        }
        public override string Style(IProtocolElement ToStyle)
        {
            Validate();
            Validations.NotNull(Registry.Engine, "Styler requires styler engine");
            Validations.NotNull(ToStyle, "ToStyle").Validate();
            // Only comparison elements pass; any other element type casts to null and fails the
            // check.
            var element = Validations.NotNull(ToStyle as IProtocolElementConditional, "ToStyle");
            IParameter op1, op2;
            // Both operand keys must be present; the name of the missing key is the text passed to
            // the failed check.
            Validations.IsTrue(ToStyle.Parameters.TryGetValue(ProtocolStylerDefaults.Logic.Conditional.Op1, out op1), ProtocolStylerDefaults.Logic.Conditional.Op1);
            Validations.IsTrue(ToStyle.Parameters.TryGetValue(ProtocolStylerDefaults.Logic.Conditional.Op2, out op2), ProtocolStylerDefaults.Logic.Conditional.Op2);
            var sb = new StringBuilder();
            // Operands are copied in unescaped as expression text, so Op1 "temp" and Op2 "40" with
            // GreaterThanOrEqualTo give ((temp) >= (40)), and "x" and "'on'" with EqualTo give
            // ((x) == ('on')).
            switch (element.ComparisonType)
            {
                case ProtocolElementComparison.EqualTo:
                    sb.Append(string.Format("(({0}) == ({1}))", op1.AsString, op2.AsString));
                    break;
                case ProtocolElementComparison.LessThan:
                    sb.Append(string.Format("(({0}) < ({1}))", op1.AsString, op2.AsString));
                    break;
                case ProtocolElementComparison.GreaterThan:
                    sb.Append(string.Format("(({0}) > ({1}))", op1.AsString, op2.AsString));
                    break;
                case ProtocolElementComparison.NotEqualTo:
                    sb.Append(string.Format("(({0}) != ({1}))", op1.AsString, op2.AsString));
                    break;
                case ProtocolElementComparison.LessThanOrEqualTo:
                    sb.Append(string.Format("(({0}) <= ({1}))", op1.AsString, op2.AsString));
                    break;
                case ProtocolElementComparison.GreaterThanOrEqualTo:
                    sb.Append(string.Format("(({0}) >= ({1}))", op1.AsString, op2.AsString));
                    break;
                default:
                    // Reached only for a ComparisonType value outside the six enum members, such
                    // as an integer cast to the enum.
                    throw new ArgumentException("Invalid conditional type");
            }
            return sb.ToString();
        }
    }
}
