#region Using Directives

using System;
using Valvabex.Generics;

#endregion

namespace Valvabex.Protocols.Sequencer
{
    #region Attribute(s)

    #endregion

    /// <summary>
    /// Base for all element stylers. AutoTrace is on by default, so the registry puts a trace
    /// message in front of each styled element unless this is turned off.
    /// </summary>
    public abstract class ProtocolElementStyler : IProtocolElementStyler
    {
        protected ProtocolElementStyler()
        {
            Attributes = ProtocolElementStylerAttributes.AutoTrace;
        }

        #region IProtocolElementStyler Members

        public abstract string Style(IProtocolElement ToStyle);

        #endregion

        #region IIdentifiable Members

        /// <summary>
        /// No 'internal' setter here! ProtocolElementStylers can be stored in persistent collections.
        /// Under this limitation, interface IMUST BE IMPLEMENTED BY THIS BASE CLASS
        /// </summary>
        public System.Guid ID
        {
            get;
            protected set;
        }

        /// <summary>
        /// Namespace independent name. MUST BE UNIQUE.
        /// </summary>
        public string Name
        {
            get;
            protected set;
        }

        /// <summary>
        /// Namespace dependent (possibly otherwise decorated) name
        /// </summary>
        public string DisplayName
        {
            get;
            protected set;
        }

        public ProtocolElementStylerAttributes Attributes
        {
            get;
            set;
        }

        /// <summary>
        /// Styler can belong to only one IS OWNED by Styler Registry
        /// </summary>
        public ProtocolStylerRegistry Registry
        {
            get;
            internal set;
        }

        /// <summary>
        /// A styler must be registered before use; each subclass's Style calls this first.
        /// </summary>
        public void Validate()
        {
            Validations.NotEmptyGuid(ID, "ID");
            Validations.NotNull(Registry, "Rogue stylers are not allowed");
        }

        #endregion
    }
}
