/*
 * Styles an AND, OR or NOT element as one Python boolean expression. Each child is styled through
 * the registry, and the results are joined with the lowercased operation name. Attributes are set
 * to None, so this styler does not carry the AutoTrace flag.
 */
using System.Collections.Generic;
using System.Text;
using Valvabex.Generics;

namespace Valvabex.Protocols.Sequencer.PythonStylers.Logic
{
    public class BooleanOperationStyler : PythonStyler
    {
    	public BooleanOperationStyler()
        {
            Name = ProtocolStylerDefaults.Logic.Boolean.Name;
            ID = GuidFactory.FromString(typeof(ProtocolElementStyler), Name);
    		Attributes = ProtocolElementStylerAttributes.None;
        }
        /// <summary>
        /// For AND and OR, the first child is written alone and each later child gets the operator
        /// in front of it. A, B and C under And give "A and B and C" once the trailing space is
        /// trimmed. Under Not, a child is written as "not (A)". The whole result gets no outer
        /// parentheses.
        /// </summary>
        private string StyleLogic(List<IProtocolElement> Elements, ProtocolElementBooleanOperation LogicOperand)
    	{
    		var sb = new StringBuilder();
    		foreach (var element in Elements)
    		{
    			if (LogicOperand == ProtocolElementBooleanOperation.Not)
    			{
    				sb.AppendFormat("{0} ({1})", LogicOperand.ToString().ToLower(), Registry.Style(element));				
    			}
    			else
    			{
    			    if (sb.Length == 0)
    				    sb.AppendFormat("{0} ", Registry.Style(element));
    				else
    					sb.AppendFormat("{0} {1} ", LogicOperand.ToString().ToLower(), Registry.Style(element));
    			}
    		}
    		return sb.ToString().Trim();
    	}
        public override string Style(IProtocolElement ToStyle)
        {
            Validate();
            Validations.NotNull(Registry.Engine, "Styler requires styler engine");
            Validations.NotNull(ToStyle, "ToStyle").Validate();
            // Only boolean logic elements pass; any other type casts to null and fails the check.
            var element = Validations.NotNull(ToStyle as IProtocolElementBooleanLogic, "ToStyle");
            var sb = new StringBuilder();
            sb.Append(StyleLogic(element.Elements, element.LogicType));
            return sb.ToString();
        }
    }
}
