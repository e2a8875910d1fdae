/*
 * A concrete registry for Python. Its constructor registers twelve stylers and then validates the
 * whole set, so construction throws if any of them fails validation. Its ID comes from the
 * registry base type and the fixed name Python, so it is the same on every instance and run,
 * unlike the random element IDs. The Contains attributes list the same styler types under dotted
 * keys as class metadata.
 */
#region Using Directives

using System;
using System.Linq;
using Valvabex.Protocols.Sequencer;
using Valvabex.Generics;
using Valvabex.Protocols.Sequencer.PythonStylers.Misc;
using Valvabex.Protocols.Sequencer.PythonStylers.Sequence;
using Valvabex.Protocols.Sequencer.PythonStylers.Events;
using Valvabex.Protocols.Sequencer.PythonStylers.Execute;
using Valvabex.Protocols.Sequencer.PythonStylers.Logic;
using Valvabex.Protocols.Sequencer.PythonStylers.Workflow;

#endregion

namespace Valvabex.Protocols.Sequencer.PythonStylers
{
    #region Static Factory attribute

    [Valvabex.Generics.Attributes.Contains(Key = "Misc.Comment",        Type = typeof(CommentStyler))]
    [Valvabex.Generics.Attributes.Contains(Key = "Sequence.ForLoop",    Type = typeof(ForLoopStyler))]
    [Valvabex.Generics.Attributes.Contains(Key = "Sequence.WhileLoop",  Type = typeof(WhileLoopStyler))]
    [Valvabex.Generics.Attributes.Contains(Key = "Workflow.Pause",      Type = typeof(PauseStyler))]
    [Valvabex.Generics.Attributes.Contains(Key = "Workflow.Abort",      Type = typeof(AbortStyler))]
    [Valvabex.Generics.Attributes.Contains(Key = "Workflow.WaitForMessages", Type = typeof(WaitStyler))]
    [Valvabex.Generics.Attributes.Contains(Key = "Events.Message",      Type = typeof(MessageStyler))]
    [Valvabex.Generics.Attributes.Contains(Key = "Execute.RawCode",       Type = typeof(RawCodeStyler))]    
    [Valvabex.Generics.Attributes.Contains(Key = "Execute.Dependency", Type = typeof(ProtocolDependencyStyler))]
    [Valvabex.Generics.Attributes.Contains(Key = "Logic.Conditional",   Type = typeof(ConditionalStyler))]
    [Valvabex.Generics.Attributes.Contains(Key = "Logic.Boolean",       Type = typeof(BooleanOperationStyler))]
    [Valvabex.Generics.Attributes.Contains(Key = "Logic.If",            Type = typeof(IfThenElseStyler))]
    #endregion
    public class PythonStylerRegistry : ProtocolStylerRegistry
    {
        #region Static Factory
        //Since I have the required attribute over the class, I will not setup a static object here
        #endregion

        public PythonStylerRegistry()
            : base()
        {
            // Each Register call keys the styler by its own Name and sets its Registry. Element
            // StylerName values must match these names for Style to find a styler.
            Register(new CommentStyler());

            // The registration order has no effect on lookup, because entries are found by name.
            Register(new ForLoopStyler());
            Register(new WhileLoopStyler());

            Register(new PauseStyler());
            Register(new AbortStyler());
            Register(new WaitStyler());

            Register(new MessageStyler());

            Register(new RawCodeStyler());

            Register(new ProtocolDependencyStyler());

            Register(new ConditionalStyler());
            Register(new BooleanOperationStyler());
            Register(new IfThenElseStyler());

            // Make sure all's in order with everything we registered
            Validate();
        }

        #region ProtocolElementStyler Members

        /// <summary>
        /// Overridable. We want our ID to be a valid deterministic guid. if two different components want to reference this.
        /// They will be talking about the same ProtocolStylerRegistry
        /// </summary>
        public override Guid ID
        {
            get
            {
                // The key is the base ProtocolStylerRegistry type, not this subclass, so Name
                // alone tells registries apart. Another language's registry therefore needs a
                // different Name to get a different ID.
                return GuidFactory.FromString(typeof(ProtocolStylerRegistry), Name);
            }
        }

        public override string Name
        {
            get
            {
                // The engine exposes this name as its own Name as well.
                return "Python";
            }
        }

        public override string DisplayName
        {
            get
            {
                return "Python Stylers Registry";
            }
        }

        public override ProtocolType Type
        {
            get
            {
                // ProtocolStylerEngine copies this value into StyledProtocol.CodeType whenever it
                // styles into a protocol.
                return ProtocolType.Python;
            }
        }

        #endregion
    }
}
