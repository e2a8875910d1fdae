/*
 * Styles all three loop shapes that share the ForLoop name as a Python for statement.
 * GetLoopParameters picks the loop variable and the iterable from the element's concrete type.
 * Style writes the header line and then the body, styled through StyleList.
 */
using System;
using System.Text;
using Valvabex.Generics;

namespace Valvabex.Protocols.Sequencer.PythonStylers.Sequence
{
    public class ForLoopStyler : PythonStyler
    {
        public ForLoopStyler()
        {
            Name = ProtocolStylerDefaults.Sequence.ForLoop.Name;
            ID = GuidFactory.FromString(typeof(ProtocolElementStyler), Name);
        }
    	protected void GetLoopParameters(IProtocolElement ToStyle, out string indexer, out string list)
    	{
    	    // The default loop variable is "index" plus the nesting depth, so loops at depths 1
    	    // and 2 get index1 and index2 and do not overwrite each other.
    	    indexer = "index" + ToStyle.Depth.ToString();
    	    list = null;
    	    
    		if (ToStyle is IProtocolElementSequenceLoop)
    		{
    			// For a counted loop, Iterations 3 gives range(0, 3), which yields 0, 1 and 2.
    			list = string.Format("range(0, {0})", (ToStyle as IProtocolElementSequenceLoop).Iterations);				
    		}
    		else if (ToStyle is IProtocolElementSequenceSet)
    		{
    		    // A foreach loop keeps the depth-based name unless it carries its own Indexer.
    		    if ((ToStyle as IProtocolElementSequenceSet).Indexer != null)
    		    {
    		        indexer = (ToStyle as IProtocolElementSequenceSet).Indexer;
    		    }
    			list = "[";
    			foreach (var item in (ToStyle as IProtocolElementSequenceSet).Items)
    			{
    				// Each item becomes a single-quoted Python literal, with backslashes doubled
    				// before quotes are escaped, so b'c becomes 'b\'c'. The trailing comma is
    				// trimmed, and an empty set gives [].
    				list += string.Format("'{0}',", ("" + item).Replace("\\", "\\\\").Replace("'", "\\'"));
    			}
    			list = list.TrimEnd(',') + "]";
    		}
    		else if (ToStyle is IProtocolElementSequenceVariable)
    		{
    			var ps = ((IProtocolElementSequenceVariable)ToStyle);
    			// A variable loop uses its own Indexer and writes the variable name as the
    			// iterable without quoting.
    			indexer = ps.Indexer;
    			list = ps.VariableName;
    		} 
    		else 
    		{
    		    throw new ArgumentException("Invalid sequence type");
    		}
    	}
        public override string Style(IProtocolElement ToStyle)
        {
            Validate();
            Validations.NotNull(Registry.Engine, "Styler requires styler engine");
            Validations.NotNull(ToStyle, "ToStyle").Validate();
            var element = Validations.NotNull(ToStyle as IProtocolElementSequence, "ToStyle");
            var sb = new StringBuilder();
            // Get collection to iterate on
            string indexer, list;
    	    GetLoopParameters(ToStyle, out indexer, out list);
            sb.AppendLine(string.Format("for {0} in {1}:", indexer, list));
            sb.Append(StyleList(element.Elements));
            return sb.ToString();
        }
    }
}
