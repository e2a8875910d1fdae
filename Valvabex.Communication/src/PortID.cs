using System;

using Valvabex.Generics;

namespace Valvabex.Communication
{
    /// <summary>
    /// Port identification.
    /// </summary>
    public class PortID : IPortID
    {
        public PortID() { }
        /// <summary>
        /// Create the identification of a given port
        /// </summary>
        /// <param name="ToIdentify">Port to identify</param>
        public PortID(IPort ToIdentify)
        {
            Validations.NotNull(ToIdentify, "ToIdentify");
            this.ClassName = Validations.NotNullNorEmpty(ToIdentify.ClassName, "ClassName");
            this.Name = Validations.NotNullNorEmpty(ToIdentify.Name, "Name");
        }

        #region IPortID Members

        /// <summary>
        /// Gets the class name.
        /// </summary>
        /// <value>
        /// The class name.
        /// </value>
        public virtual string ClassName { get; set; }

        public string Name
        {
            get; set;
        }

        /// <summary>
        /// Gets the identifier.
        /// </summary>
        /// <value>
        /// The identifier.
        /// </value>
        public virtual Guid ID
        {
            get
            {
                try
                {
                    // The identifier is derived from Name alone; if derivation throws, Guid.Empty
                    // is returned instead.
                    return GuidFactory.FromString(typeof(Port), Name);
                }
                catch
                {
                    return Guid.Empty;
                }
            }
        }
        #endregion
    }
}
