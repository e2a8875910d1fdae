/*
 * Holds one session's ID, identity, properties, attribute flags and creation time as a
 * serializable data contract. Assigning Properties reruns RefreshAttributes, which derives flags
 * from the managed product. The main constructor null-checks both arguments and then derives the
 * flags. The copy constructor rebuilds the identity, shares the other session's Properties object
 * and then takes its attributes as they are.
 */
using System;
using System.Runtime.Serialization;
using Valvabex.Generics;
using Valvabex.Security;

namespace Valvabex.Sessions
{
    [DataContract(Namespace = "")]
    public class SessionContext : ISession
    {
        private Identity m_UserIdentity;
        private SessionProperties m_Properties;
        /// <summary>
        /// Each new instance starts with a fresh random ID and the current UTC time; the copy
        /// constructor replaces both with the source's values.
        /// </summary>
        private Guid m_ID = Guid.NewGuid();
        private DateTime m_Created = DateTime.UtcNow;

        /// <summary>
        ///     Creates a session with an automatically generated random Guid ID
        /// </summary>
        public SessionContext(Identity UserIdentity, SessionProperties Properties)
        {
            m_UserIdentity = Validations.NotNull(UserIdentity, "UserIdentity");
            m_Properties = Validations.NotNull(Properties, "Properties");
            RefreshAttributes();
        }

        /// <summary>
        ///     Generates a copy of another session context
        /// </summary>
        public SessionContext(ISession Other)
        {
            UserIdentity = new Identity(Other.UserIdentity);
            ID = Other.ID;
            Properties = Other.Properties;
            Created = Other.Created;
            // This must come after the Properties assignment, because that setter reruns
            // RefreshAttributes; assigning it last makes the copy's flags match the source
            // exactly.
            Attributes = Other.Attributes;
        }

        protected virtual void RefreshAttributes()
        {
            if (Properties == null)
                return;

            if (Properties.ManagedProduct == null)
                return;

            /*
             * Reset any application defined attributes
             */
            var appAttributes = Properties.ManagedProduct.Attributes;
            // Any one of these three product flags turns FastRecycle on; with none of them set,
            // FastRecycle is cleared.
            if (appAttributes.HasFlag(Products.ProductAttributes.EnableSessionFastRecycle) ||
                appAttributes.HasFlag(Products.ProductAttributes.EnableSessionAppDomainCaching) ||
                appAttributes.HasFlag(Products.ProductAttributes.EnableSessionInMemoryCaching))
                Attributes |= SessionAttributes.FastRecycle;
            else
                Attributes &= ~SessionAttributes.FastRecycle;

            /*
             * Reset any configuration defined attributes
             */
            var configAttributes = (SessionAttributes)Properties.ManagedProduct.RuntimeProperties.SessionAttributes;
            // A configured value of zero adds NonAuditable; any other value is ORed in, so earlier
            // bits stay set. For example, a value of 2 adds FastRecycle.
            if (configAttributes == SessionAttributes.Default)
                Attributes |= SessionAttributes.NonAuditable;
            else
                Attributes |= configAttributes;
        }

        [DataMember]
        public Guid ID
        {
            get { return m_ID; }
            set { m_ID = value; }
        }

        [DataMember]
        public Identity UserIdentity
        {
            get { return m_UserIdentity; }
            set { m_UserIdentity = value; }
        }

        [DataMember]
        public SessionProperties Properties
        {
            get { return m_Properties; }
            set
            {
                m_Properties = value;
                RefreshAttributes();
            }
        }

        [DataMember]
        public SessionAttributes Attributes { get; set; }

        [DataMember]
        public DateTime Created
        {
            // The default value is held in UTC and is returned converted to local time.
            get { return m_Created.ToLocalTime(); }
            set { m_Created = value; }
        }

        public void Validate()
        {
            Properties.Validate();
        }
    }
}
