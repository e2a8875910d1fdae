/*
 * Binds to exactly one styler registry and turns an element tree into code. Style first runs
 * Preprocess to stamp each element's Depth from its position, then hands the root to the registry.
 * The StyledProtocol overloads store the code, the registry's code type and the source element,
 * and Restyle repeats this for the stored element. Name, DisplayName, Validate and Attributes all
 * forward to the registry.
 */
#region Using Directives

using System;
using Valvabex.Generics;

#endregion

namespace Valvabex.Protocols.Sequencer
{
    #region Attribute(s)

    #endregion

    public class ProtocolStylerEngine : IProtocolStylerEngine
    {
        ProtocolStylerRegistry m_StylerRegistry;

        public ProtocolStylerEngine(ProtocolStylerRegistry StylerRegistry)
        {
            // The registry is validated before it is attached. One that another engine already
            // owns is refused, so each registry has a single engine.
            Validations.NotNull(StylerRegistry, "StylerRegistry").Validate();
            if (StylerRegistry.Engine != null)
            {
                throw new ArgumentException("StylerRegistry is already attached to a styler engine");
            }
            m_StylerRegistry = StylerRegistry;
            m_StylerRegistry.Engine = this;
            ID = Guid.NewGuid();
        }

        protected void Preprocess(IProtocolElement Root, int ParentDepth = -1)
        {
            (Root as ProtocolElement).Depth = ParentDepth + 1;
            
            // The parent's Depth is set before its children are visited and passed down. For
            // example, the root gets 0, a loop inside it 1, and an element inside that loop 2.
            IProtocolElementSequence _seq = Root as IProtocolElementSequence;
            if (_seq != null)
            {
                foreach (var elem in _seq.Elements)
                {
                    Preprocess(elem, Root.Depth);
                }
            }

            // This check is separate from the sequence case, so an element implementing both
            // interfaces has all its lists visited. The Conditional element is not visited.
            IProtocolElementIfThenElse _ifthen = Root as IProtocolElementIfThenElse;
            if (_ifthen != null)
            {
                foreach (var elem in _ifthen.Then)
                {
                    Preprocess(elem, Root.Depth);
                }
                foreach (var elem in _ifthen.Else)
                {
                    Preprocess(elem, Root.Depth);
                }
            }
        }

        public string Style(IProtocolElement ToStyle)
        {
            // Depth must be stamped before the registry runs, because trace messages and
            // indentation read element Depth.
            Preprocess(ToStyle, -1);
            return Registry.Style(ToStyle);
        }

        public void Style(IProtocolElement ToStyle, ref StyledProtocol TargetProtocol)
        {
            // This goes through Style, so Preprocess runs again and depths follow any edits made
            // to the tree since the last call.
            TargetProtocol.Code = Style(ToStyle);
            TargetProtocol.CodeType = Registry.Type;
            // The same object is stored, not a copy, so later changes to the tree show up when
            // Restyle runs.
            TargetProtocol.SourceElement = ToStyle as ProtocolElement;
        }

        public void Restyle(ref StyledProtocol SourceProtocol)
        {
            Style((IProtocolElement)SourceProtocol.SourceElement, ref SourceProtocol);
        }

        #region INameable Members

        public Guid ID
        {
            get;
            internal set;
        }

        public string Name
        {
            get
            {
                return m_StylerRegistry.Name;
            }            
        }


        public string DisplayName
        {
            get
            {
                return m_StylerRegistry.DisplayName;
            }
        }

        public void Validate()
        {
            m_StylerRegistry.Validate();
        }

        #endregion

        #region IProtocolStylerEngine Members

        public ProtocolStylerRegistry Registry
        {
            get
            {
                return m_StylerRegistry;
            }
        }

        #endregion

        #region IProtocolElementStyler Members

        public ProtocolElementStylerAttributes Attributes
        {
            get
            {
                return m_StylerRegistry.Attributes;
            }
            set
            {
                m_StylerRegistry.Attributes = value;
            }
        }

        #endregion
    }
}
