/*
 * An abstract collection of stylers keyed by styler name. It resolves each element to the styler
 * named in its StylerName and returns that styler's output. When both the registry and the chosen
 * styler have AutoTrace, any element that is neither Event nor Logic gets a message event carrying
 * its ID, styled in front of its own code at the same depth. Subclasses supply identity, name and
 * code type, and the engine link is set once by ProtocolStylerEngine.
 */
#region Using Directives

using System;
using System.Collections.Generic;
using Valvabex.Generics;

#endregion

namespace Valvabex.Protocols.Sequencer
{
    #region Attribute(s)

    #endregion

    public abstract class ProtocolStylerRegistry : ParameterList, IProtocolStylerRegistry
    {
        protected ProtocolStylerRegistry()
        {
            Attributes = ProtocolElementStylerAttributes.AutoTrace;
        }

        public void Register(ProtocolElementStyler ToRegister)
        {
            // Ownership is set before the styler is inserted, because the styler's Validate
            // requires a Registry. Entries are keyed by the styler's Name.
            ToRegister.Registry = this;
            AddAsParameter(ToRegister.Name, ToRegister);
        }

        #region IProtocolElementStyler Members

        public abstract Guid ID
        {
            get; 
        }

        public abstract string Name
        {
            get; 
        }

        public abstract string DisplayName
        {
            get; 
        }

        public abstract ProtocolType Type
        {
            get; 
        }

        public IProtocolStylerEngine Engine
        {
            get;
            internal set;
        }

        public string Style(IProtocolElement ToStyle)
        {
            IParameter _p;
            // A StylerName that no registered styler uses fails here, and the message includes
            // that name.
            Validations.IsTrue(TryGetValue(ToStyle.StylerName, out _p), string.Format("Styler '{0}' not found", ToStyle.StylerName));

            // The stored parameter must resolve to an IProtocolElementStyler. A null result is
            // reported as corrupt or mismatched.
            IProtocolElementStyler _styler = _p.AsTypeOf<IProtocolElementStyler>();
            Validations.NotNull(_styler, string.Format("Styler '{0}' is corrupt or of mismatching type", ToStyle.StylerName));

            string _styled = _styler.Style(ToStyle);

            // Both flags must be set, so clearing AutoTrace on either the registry or a single
            // styler stops the trace message.
            if (Attributes.HasFlag(ProtocolElementStylerAttributes.AutoTrace) &&
                _styler.Attributes.HasFlag(ProtocolElementStylerAttributes.AutoTrace))
            {
                switch (ToStyle.Type)
                {
                    case ProtocolElementType.Event:
                    case ProtocolElementType.Logic:
                        break;

                    default:
                        IProtocolElement _msg = ProtocolElementFactory.Events.CreateEventMessage(ToStyle.ID.ToString());
                        (_msg as ProtocolElement).Depth = ToStyle.Depth;
                        // The trace message goes back through Style. It is an Event, so it gets no
                        // trace of its own and the recursion ends after one level. For example, a
                        // loop at depth 1 yields the message's code followed by the loop's code.
                        _styled = Style(_msg) + _styled;
                        break;
                }
            }
            
            return _styled;
        }

        public ProtocolStylerRegistry Registry
        {
            get 
            { 
                return this; 
            }
        }

        #endregion

        #region IValidate Members

        #endregion

        #region INameable Members

        #endregion

        #region INameableForDisplay Members

        #endregion

        #region IIdentifiable Members

        #endregion

        #region IParameter Members

        #endregion

        #region IParameters Members

        #endregion

        #region IDictionary<string,IParameter> Members

        #endregion

        #region IProtocolElementStyler Members

        /// <summary>
        /// The constructor sets this to AutoTrace. Clearing it, directly or through the engine's
        /// Attributes setter, turns tracing off for every styler.
        /// </summary>
        public ProtocolElementStylerAttributes Attributes
        {
            get;
            set;
        }

        #endregion

        #region IProtocolStyler Members

        #endregion

        #region IProtocolElementStylerID Members

        #endregion
    }
}
