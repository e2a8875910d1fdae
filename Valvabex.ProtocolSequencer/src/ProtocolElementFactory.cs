/*
 * Builds protocol elements of each kind. Builders check their inputs with Validations, pack values
 * into a fresh ParameterList under keys from ProtocolStylerDefaults, and tag the element with a
 * Name constant from the same class. The Python stylers read the same keys back, so a key used
 * here and in a styler must match. Loop, boolean and if/then/else builders create dedicated
 * element types with null parameters. Their children are added afterwards, either through the
 * returned element's Elements list or through AddElementToThen and AddElementToElse.
 */
using System;
using Valvabex.Generics;

namespace Valvabex.Protocols.Sequencer
{
	public static class ProtocolElementFactory
	{
		public static class Comment
		{
			/// <summary>
			/// Null or empty text fails validation; the text is stored under the Misc.Comment.Value
			/// key, which CommentStyler reads back.
			/// </summary>
			public static IProtocolElement Create(string Text)
			{
				IParameters parameters = new ParameterList();
				parameters.AddAsParameter(ProtocolStylerDefaults.Misc.Comment.Value, Validations.NotNullNorEmpty(Text, "Text"));
				return new ProtocolElement(ProtocolElementType.Comment, ProtocolStylerDefaults.Misc.Comment.Name, parameters);
			}
		}

        public static class Sequence
        {
        	/// <summary>
        	/// Gives the same element as CreateForLoop(1): a counted loop with no children, styled
        	/// as range(0, 1).
        	/// </summary>
        	public static IProtocolElementSequenceLoop Create()
        	{
				return new ProtocolElementSequenceLoop(ProtocolStylerDefaults.Sequence.ForLoop.Name, null) { Iterations = 1 };
        	}
        	/// <summary>
        	/// Iterations is not checked here; ForLoopStyler writes range(0, Iterations), so 3
        	/// gives range(0, 3) and 0 gives an empty range.
        	/// </summary>
        	public static IProtocolElementSequenceLoop CreateForLoop(int SequenceIterations = 1)
        	{
				return new ProtocolElementSequenceLoop(ProtocolStylerDefaults.Sequence.ForLoop.Name, null) { Iterations = SequenceIterations };
        	}
        	/// <summary>
        	/// Indexer must be non-empty and Set non-null, but an empty Set is accepted and styles
        	/// as an empty list.
        	/// </summary>
        	public static IProtocolElementSequenceSet CreateForeachLoop(string Indexer, string[] Set)
        	{
        		return new ProtocolElementSequenceSet(
        		    Validations.NotNullNorEmpty(Indexer, "Indexer"),
        		    Validations.NotNull(Set, "Set"),
        		    ProtocolStylerDefaults.Sequence.ForLoop.Name, null);
        	}
        	/// <summary>
        	/// Loops over a runtime variable rather than literal items: Indexer "i" and
        	/// VariableName "steps" style as "for i in steps:". It shares the ForLoop name, so one
        	/// styler serves all three loop shapes.
        	/// </summary>
        	public static IProtocolElementSequenceVariable CreateForLoop(string Indexer, string VariableName)
        	{
				return new ProtocolElementSequenceVariable(
				    Validations.NotNullNorEmpty(Indexer, "Indexer"),
				    Validations.NotNull(VariableName, "VariableName"),
        		    ProtocolStylerDefaults.Sequence.ForLoop.Name, null);
        	}
        	/// <summary>
        	/// The condition is not checked here; WhileLoopStyler accepts only boolean logic or
        	/// comparison elements when it styles the loop.
        	/// </summary>
        	public static IProtocolElementSequenceWhileLoop CreateWhileLoop(IProtocolElement Conditional)
        	{
        	    return new ProtocolElementSequenceWhileLoop(Conditional, ProtocolStylerDefaults.Sequence.WhileLoop.Name, null);
        	}
        }
        
        public static class Workflow
        {
        	public static IProtocolElement CreatePause(TimeSpan Duration)
        	{
				IParameters parameters = new ParameterList();
				parameters.AddAsParameter(ProtocolStylerDefaults.Workflow.Pause.Value, Validations.NotNull(Duration, "Duration"));
				return new ProtocolElement(ProtocolElementType.Workflow, ProtocolStylerDefaults.Workflow.Pause.Name, parameters);
        	}
			public static IProtocolElement CreatePause()
			{
			    // Delegates with TimeSpan.MaxValue as the stored duration.
			    return CreatePause(TimeSpan.MaxValue);
			}
        	public static IProtocolElement CreateAbort()
        	{
        		// Abort carries no values, so its element is built with a null parameter list.
        		return new ProtocolElement(ProtocolElementType.Workflow, ProtocolStylerDefaults.Workflow.Abort.Name, null);
        	}
        	/// <summary>
        	/// Messages, Reply and Prompt are stored under three separate Workflow.Wait keys in one
        	/// element.
        	/// </summary>
        	public static IProtocolElement CreateWaitOn(string[] Messages, string Reply, string Prompt = null)
        	{
				IParameters parameters = new ParameterList();
				parameters.AddAsParameter(ProtocolStylerDefaults.Workflow.Wait.Value, Validations.NotNull(Messages, "Messages"));
				parameters.AddAsParameter(ProtocolStylerDefaults.Workflow.Wait.Reply, Validations.NotNull(Reply, "Reply"));
				parameters.AddAsParameter(ProtocolStylerDefaults.Workflow.Wait.Prompt, Validations.NotNull(Prompt, "Prompt"));
				return new ProtocolElement(ProtocolElementType.Workflow, ProtocolStylerDefaults.Workflow.Wait.Name, parameters);
        	}
        }
        
        public static class Events
        {
        	public static IProtocolElement CreateEventMessage(string Text)
        	{
				IParameters parameters = new ParameterList();
				// Null or empty text fails validation before the element is built.
				parameters.AddAsParameter(ProtocolStylerDefaults.Events.Message.Value, Validations.NotNullNorEmpty(Text, "Text"));
				return new ProtocolElement(ProtocolElementType.Event, ProtocolStylerDefaults.Events.Message.Name, parameters);
        	}
        }
        
        public static class Execute
        {
        	/// <summary>
        	/// The code string is stored as given, and RawCodeStyler later emits it verbatim.
        	/// </summary>
        	public static IProtocolElement CreateRawCode(string Code)
        	{
				IParameters parameters = new ParameterList();
				parameters.AddAsParameter(ProtocolStylerDefaults.Execute.Rawcode.Value, Validations.NotNullNorEmpty(Code, "Code"));
				return new ProtocolElement(ProtocolElementType.Execute, ProtocolStylerDefaults.Execute.Rawcode.Name, parameters);
        	}
        	/// <summary>
        	/// Stores the protocol and the dependency list without checking either;
        	/// ProtocolDependencyStyler adds the protocol to this list while styling.
        	/// </summary>
        	public static IProtocolElement CreateDependencyCall(IProtocol Protocol, ref ProtocolParameters DependencyList)
        	{
				IParameters parameters = new ParameterList();
				parameters.AddAsParameter(ProtocolStylerDefaults.Execute.Dependency.Value, Protocol);
				parameters.AddAsParameter(ProtocolStylerDefaults.Execute.Dependency.Dependents, DependencyList);
				return new ProtocolElement(ProtocolElementType.Execute, ProtocolStylerDefaults.Execute.Dependency.Name, parameters);
        	}
        }
        
        public static class Logic
        {
        	/// <summary>
        	/// Operands are plain strings that are later inserted unescaped into the styled
        	/// comparison: "x", GreaterThan, "5" styles as ((x) &gt; (5)). Null operands fail
        	/// validation, and the comparison type is kept on the element rather than in the
        	/// parameters.
        	/// </summary>
        	public static IProtocolElement CreateConditional(string LeftOperand, ProtocolElementComparison Type, string RightOperand)
        	{
				IParameters parameters = new ParameterList();
				parameters.AddAsParameter(ProtocolStylerDefaults.Logic.Conditional.Op1, Validations.NotNull(LeftOperand, "LeftOperand"));
				parameters.AddAsParameter(ProtocolStylerDefaults.Logic.Conditional.Op2, Validations.NotNull(RightOperand, "RightOperand"));
				return new ProtocolElementConditional(Type, ProtocolStylerDefaults.Logic.Conditional.Name, parameters);
        	}
        	public static IProtocolElement CreateBooleanLogic(ProtocolElementBooleanOperation Type, IProtocolElement[] Elements = null)
        	{
        		// The element is created with no children; children are added only after all the
        		// checks below have run.
        		ProtocolElementBooleanLogic element = new ProtocolElementBooleanLogic(Type, ProtocolStylerDefaults.Logic.Boolean.Name, null);
        		// Each child must itself be boolean logic or a comparison, so nested trees such as
        		// AND(NOT(a), b) can be built, while loops or actions fail the check.
        		foreach (var child in Elements ?? new IProtocolElement[0])
        		{
        		    Validations.IsTrue(child is IProtocolElementBooleanLogic || child is IProtocolElementConditional, "Invalid logic operation");
        		}
        		// A null array skips the count checks and gives an empty operation whose children
        		// can be added later through Elements. Otherwise the count is checked per
        		// operation: NOT needs exactly one child, while AND and OR need at least two, so
        		// three children form one flat AND.
        		if (Elements != null)
        		{
        			switch (Type)
        			{
        			    case ProtocolElementBooleanOperation.Not:
        			        Validations.IsTrue(Elements.Length == 1, "Invalid NOT operation");
        			        break;
                        case ProtocolElementBooleanOperation.And:
                            Validations.IsTrue(Elements.Length >= 2, "Invalid AND operation");
                            break;
                        case ProtocolElementBooleanOperation.Or:
                            Validations.IsTrue(Elements.Length >= 2, "Invalid OR operation");
                            break;
        			}
        			element.Elements.AddRange(Elements);
        		}
        		return element;
        	}
			/// <summary>
			/// The wrappers below pass exactly one or two children, which meets the NOT and AND/OR
			/// counts; the child type check still applies.
			/// </summary>
			public static IProtocolElement CreateBooleanLogicNOT(IProtocolElement Statement)
			{
			    return CreateBooleanLogic(ProtocolElementBooleanOperation.Not, new IProtocolElement[] { Statement });
			}
			public static IProtocolElement CreateBooleanLogicAND(IProtocolElement Element1, IProtocolElement Element2)
			{
			    return CreateBooleanLogic(ProtocolElementBooleanOperation.And, new IProtocolElement[] { Element1, Element2 });
			}
			public static IProtocolElement CreateBooleanLogicOR(IProtocolElement Element1, IProtocolElement Element2)
			{
			    return CreateBooleanLogic(ProtocolElementBooleanOperation.Or, new IProtocolElement[] { Element1, Element2 });
			}
			/// <summary>
			/// The condition is not validated here; IfThenElseStyler styles it through the
			/// registry.
			/// </summary>
			public static IProtocolElement CreateIfThenElse(IProtocolElement Conditional)
        	{
				return new ProtocolElementIfThenElse(Conditional, ProtocolStylerDefaults.Logic.If.Name, null);
        	}
        	/// <summary>
        	/// Only the concrete ProtocolElementIfThenElse is accepted, because any other element
        	/// casts to null and fails the NotNull check. The same element is returned so that
        	/// calls can be chained.
        	/// </summary>
        	public static IProtocolElement AddElementToThen(IProtocolElement IfThenElse, IProtocolElement ToAdd)
        	{
        		var parent = Validations.NotNull(IfThenElse as ProtocolElementIfThenElse, "IfThenElse");
        		parent.Then.Add(Validations.NotNull(ToAdd, "ToAdd"));
        		return IfThenElse;
        	}
        	/// <summary>
        	/// Mirrors AddElementToThen for the Else list; IfThenElseStyler writes an else block
        	/// only when this list is non-empty.
        	/// </summary>
        	public static IProtocolElement AddElementToElse(IProtocolElement IfThenElse, IProtocolElement ToAdd)
        	{
        		var parent = Validations.NotNull(IfThenElse as ProtocolElementIfThenElse, "IfThenElse");
        		parent.Else.Add(Validations.NotNull(ToAdd, "ToAdd"));
        		return IfThenElse;
        	}

        }	
	}
}
