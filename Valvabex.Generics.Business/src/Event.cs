/*
 * Wraps an ITimeStamped content item with a type, a workflow status, a random ID and the name of
 * the class that built it. The whole is serialized as a data contract, with its content types
 * listed as known types. The publish trail holds the ID of each hub that has sent the event. Hubs
 * check the trail so that linked hubs deliver one event only once. GetMessage returns text only
 * for an Event whose content is a TimeStampedMessage.
 */
using Valvabex.Generics;
using Valvabex.Generics.Attributes;
using Valvabex.Generics.Business;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using System.Runtime.Serialization;

namespace Valvabex.Generics.Business
{
    [DataContract(Namespace = "")]
    [KnownType(typeof(TimeStamped))]
    [KnownType(typeof(Generics.Business.DataAcquisition.DataEventArgs))]
    [KnownType(typeof(TimeStampedParameters))]
    [KnownType(typeof(TimeStampedMessage))]
    [KnownType(typeof(TimeStampedException))]
    [KnownType(typeof(TimeStampedProgress))]
    [KnownType(typeof(TimeStampedRPC))]
    [KnownType(typeof(TimeStampedRPCReply))]
    public class Event : IEvent
    {
        /// <summary>
        /// Appends the publisher's ID at most once; the lock keeps the check and the add together
        /// among concurrent recorders.
        /// </summary>
        internal virtual void RecordPublisher(IEventPub Publisher)
        {
            EnsurePublishTrail();
            lock (m_PublishTrail)
            {
                if (!(HasBeenPublishedBy(Publisher)))
                {
                    PublishTrail.Add(Publisher.ID);
                }
            }
        }
        internal virtual bool HasBeenPublishedBy(IEventPub Publisher)
        {
            return PublishTrail.Contains(Publisher.ID);
        }

        /// <summary>
        /// Recreates the list when the field is null, for example after PublishTrail was assigned
        /// null, so callers never see a null trail.
        /// </summary>
        private List<Guid> EnsurePublishTrail()
        {
            if (m_PublishTrail == null) { m_PublishTrail = new List<Guid>(); }
            return m_PublishTrail;
        }

        private List<Guid> m_PublishTrail = new List<Guid>();
        private Guid m_ID = Guid.NewGuid();
        private EventType m_Type;
        private WorkflowStatus m_Status;
        private ITimeStamped m_Content;
        private string m_Source;

        public Event(EventType Type, WorkflowStatus Status, ITimeStamped Content)
        {
            m_Content = Validations.NotNull(Content, "Content");
            m_Status = Status;
            m_Type = Type;
            try
            {
                // Frame 1 is the method that called this constructor, so Source names its
                // declaring class. Any failure, such as a frame with no method info, falls back to
                // "Unknown".
                StackFrame sf = new StackFrame(1);
                MethodBase mb = sf.GetMethod();
                m_Source = sf.GetMethod().DeclaringType.Name;
            }
            catch
            {
                m_Source = "Unknown";
            }
        }

        [DataMember]
        public virtual Guid ID
        {
            get { return m_ID; }
            set { m_ID = value; }
        }
        [DataMember]
        public virtual EventType Type
        {
            get { return m_Type; }
            internal set { m_Type = value; }
        }
        [DataMember]
        public virtual WorkflowStatus Status
        {
            get { return m_Status; }
            internal set { m_Status = value; }
        }

        public override string ToString()
        {
            return string.Format("{0} ({1})",
                m_Content.ToString(),
                Status.ToString());
        }

        [DataMember]
        public ITimeStamped Content
        {
            get { return m_Content; }
            set { m_Content = value; }
        }
        [DataMember]
        public string Source
        {
            get { return m_Source; }
            set { m_Source = value; }
        }

        /// <summary>
        /// Not stored on the event: it reads the content's timestamp, so Content must be non-null.
        /// </summary>
        public DateTime TimeStamp
        {
            get
            {
                return m_Content.TimeStamp;
            }
        }

        /// <summary>
        /// MemberwiseClone is shallow. The clone shares Content and the PublishTrail list with the
        /// original, so recording a publisher on either one shows on both.
        /// </summary>
        public object Clone()
        {
            return (Event)MemberwiseClone();
        }

        [DataMember]
        public List<Guid> PublishTrail
        {
            get { return EnsurePublishTrail(); }
            set { m_PublishTrail = value; }
        }
    }

    public static class EventExtensions
    {
        public static string GetMessage(this ITimeStamped timeStamped)
        {
            string message = "";
            // Yields an empty string for anything that is not an Event, or whose content is not a
            // TimeStampedMessage.
            TimeStampedMessage tsm = (timeStamped as Event)?.Content as TimeStampedMessage;
            if (tsm != null)
            {
                message = tsm.Message;
            }
            return message;
        }
    }
}
