using System;
using System.Linq;
using System.Runtime.Serialization;
using System.Security.Principal;
using System.ServiceModel;
using Valvabex.Security.Accounts;

namespace Valvabex.Security
{
    /// <summary>
    /// A user account as the framework records it (owner of stored items, audit records, sessions).
    /// A new instance is the account this process runs as. Two identities are equal when their
    /// names are, ignoring case, as OS account names are.
    /// </summary>
    [DataContract(Namespace = "Security")]
    [KnownType(typeof(ServiceIdentity))]
    public class Identity : IIdentity
    {
        /// <summary>
        /// The OS identity this one was taken from; null when built from stored fields, in which
        /// case the account is looked up by name.
        /// </summary>
        private WindowsIdentity m_Windows;
        private string m_Name;

        public Identity()
            : this(WindowsIdentity.GetCurrent())
        {
        }

        public Identity(IIdentity Source)
            : this(Source.Name, Source.IsAuthenticated, Source.AuthenticationType)
        {
            m_Windows = Source as WindowsIdentity;
        }

        public Identity(Identity Other)
            : this(Other.Name, Other.IsAuthenticated, Other.AuthenticationType)
        {
            m_Windows = Other.m_Windows;
        }

        public Identity(string Name, bool IsAuthenticated, string AuthenticationType)
        {
            m_Name = Name;
            this.IsAuthenticated = IsAuthenticated;
            this.AuthenticationType = AuthenticationType;
        }

        /// <summary>
        /// Account name as the OS gives it ("DOMAIN\user" on Windows, "user" under Mono).
        /// Setting another name drops the OS identity held so far.
        /// </summary>
        [DataMember]
        public string Name
        {
            get { return m_Name; }
            set
            {
                if (!string.Equals(m_Name, value, StringComparison.OrdinalIgnoreCase))
                    m_Windows = null;
                m_Name = value;
            }
        }

        [DataMember]
        public bool IsAuthenticated { get; set; }

        [DataMember]
        public string AuthenticationType { get; set; }

        /// <summary>
        /// Name qualified by its domain, the user's domain being added when Name has none.
        /// </summary>
        public string FullName
        {
            get { return (Name ?? string.Empty).Contains('\\') ? Name : Environment.UserDomainName + "\\" + Name; }
        }

        /// <summary>
        /// Valvabex roles of this account, read from its OS group memberships.
        /// </summary>
        public ValvabexRoles Roles
        {
            get { return AccountManager.GetRoles(this); }
        }

        /// <summary>
        /// Applies Check to this account's principal; an account the OS does not know passes no
        /// check.
        /// </summary>
        internal bool Holds(Func<WindowsPrincipal, bool> Check)
        {
            try
            {
                return Check(new WindowsPrincipal(m_Windows ?? new WindowsIdentity(Name.Split('\\').Last())));
            }
            catch (Exception)
            {
                return false;
            }
        }

        public static bool operator ==(Identity Left, Identity Right)
        {
            if (ReferenceEquals(Left, null) || ReferenceEquals(Right, null))
                return ReferenceEquals(Left, Right);
            return string.Equals(Left.Name, Right.Name, StringComparison.OrdinalIgnoreCase);
        }

        public static bool operator !=(Identity Left, Identity Right)
        {
            return !(Left == Right);
        }

        public override bool Equals(object Other)
        {
            return this == (Other as Identity);
        }

        public override int GetHashCode()
        {
            return (Name ?? string.Empty).ToUpperInvariant().GetHashCode();
        }

        public override string ToString()
        {
            return Name;
        }
    }

    /// <summary>
    /// Inside a WCF operation, the calling client's account when the binding authenticates it;
    /// otherwise (no security context, anonymous caller) the account the service runs as.
    /// </summary>
    [DataContract(Namespace = "Security")]
    public class ServiceIdentity : Identity
    {
        public ServiceIdentity()
            : base(Caller())
        {
        }

        private static IIdentity Caller()
        {
            ServiceSecurityContext context = ServiceSecurityContext.Current;
            if (context != null && !context.IsAnonymous && context.WindowsIdentity != null && !context.WindowsIdentity.IsAnonymous)
                return context.WindowsIdentity;
            return WindowsIdentity.GetCurrent();
        }
    }
}
