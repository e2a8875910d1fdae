/*
 * Stores subscriber delegates by execution mode and by single EventType member; a subscription to
 * a combined value is split into the members it contains. Publishing walks every distinct member.
 * For each member wholly contained in the event's Type, it starts the async handlers as tasks and
 * calls the sync handler inline. It then waits up to 120 seconds for the tasks. The event's
 * publish trail stops one hub from delivering the same event twice. Handler exceptions are logged
 * and not rethrown.
 */
using log4net;
using System;
using System.Collections.Generic;
using System.Collections.Concurrent;
using System.Linq;
using System.Threading.Tasks;
using Valvabex.Metadata;
using Valvabex.Generics.Extensions;

namespace Valvabex.Generics.Business
{
    public class EventPubHub : IEventPubHub
    {
        /// <summary>
        /// The outer key is the execution mode. The inner key is an EventType member, mapped to a
        /// multicast delegate of its handlers.
        /// </summary>
        private readonly Dictionary<ExecutionType, Dictionary<EventType, EventHandler>> m_Subscriptions;
        private readonly Guid m_ID = Guid.NewGuid();
        private readonly ILog m_Logger = Log.Initialize();

        public EventPubHub()
        {
            m_Subscriptions = new Dictionary<ExecutionType, Dictionary<EventType, EventHandler>>();
            lock (m_Subscriptions)
            {
                m_Subscriptions.Add(ExecutionType.AsyncHandler, new Dictionary<EventType, EventHandler>());
                m_Subscriptions.Add(ExecutionType.SyncHandler, new Dictionary<EventType, EventHandler>());
            }
        }

        /// <summary>
        /// Checks and records in one call: the first time this hub sees the event, it marks it and
        /// returns false; every later call returns true.
        /// </summary>
        protected internal virtual bool HasAlreadyPublished(Event Payload)
        {
            if (Payload.HasBeenPublishedBy(this)) { return true; }
            Payload.RecordPublisher(this);
            return false;
        }

        /// <summary>
        /// An exception from one handler is logged, so delivery to the other handlers continues.
        /// </summary>
        private void PublishToHandler(EventHandler Handler, object Sender, Event Payload)
        {
            try
            {
                if (Handler == null) { return; }
                Handler(Sender, Payload.Type, Payload);
            }
            catch (Exception x)
            {
                m_Logger.Error("Event publishing failure", x);
            }
        }

        protected internal virtual void PublishToSubscribers(object Sender, Event Payload)
        {
            // Handlers are started under the lock and waited on outside it, so an async handler
            // may subscribe, unsubscribe or publish on this hub.
            List<Task> concurrentSubscribers = new List<Task>();
            lock (m_Subscriptions)
            {
                if (!(m_Subscriptions.Keys.Count > 0)) { return; }

                // Distinct merges enum names that share a value. A member matches when all its
                // bits are in Type, so Data|Debug reaches the subscribers of Data and of Debug. A
                // handler registered under several matched members is called once for each of
                // them.
                foreach (var eType in Enum.GetValues(typeof(EventType)).Cast<EventType>().Distinct())
                {
                    EventType publishFlagTarget = eType;
                    if ((publishFlagTarget & Payload.Type) == publishFlagTarget)
                    {
                        if (m_Subscriptions[ExecutionType.AsyncHandler].ContainsKey(publishFlagTarget))
                        {
                            try
                            {
                                Delegate[] subscribers = m_Subscriptions[ExecutionType.AsyncHandler][publishFlagTarget].GetInvocationList();

                                if (null != subscribers)
                                {
                                    Delegate[] subs = m_Subscriptions[ExecutionType.AsyncHandler][publishFlagTarget].GetInvocationList();
                                    foreach (var s in subs)
                                    {
                                        EventHandler subscriber = (EventHandler)s;
                                        concurrentSubscribers.Add(Task.Factory.StartNew(() => { PublishToHandler(subscriber, Sender, Payload); }));
                                    }
                                }
                            }
                            catch (Exception x)
                            {
                                m_Logger.Warn(x.Message);
                            }
                        }

                        // The sync handler runs on the publishing thread while the subscription
                        // lock is held.
                        EventHandler blockingSubscriber;
                        if (m_Subscriptions[ExecutionType.SyncHandler].TryGetValue(publishFlagTarget, out blockingSubscriber)) 
                        { 
                            PublishToHandler(blockingSubscriber, Sender, Payload);
                        }
                    }
                }
            }

            // Waits outside the lock. An empty task list returns at once; if the tasks do not all
            // finish within 120 seconds, the IsTrue check fails with the timeout message.
            Validations.IsTrue(Task.WaitAll(concurrentSubscribers.ToArray(), TimeSpan.FromSeconds(120)), "Event publication timeout");
        }

        /// <summary>
        /// Adds the handler under each member whose bits all lie in SubscribeTo, in the table for
        /// the subscriber's execution mode; subscribing twice adds the handler twice.
        /// </summary>
        public virtual void Subscribe(EventType SubscribeTo, IEventSub Subscriber)
        {
            lock (m_Subscriptions)
            {
                foreach (var eType in Enum.GetValues(typeof(EventType)).Cast<EventType>().Distinct())
                {
                    EventType subscribeFlagTarget = eType;
                    if ((subscribeFlagTarget & SubscribeTo) == subscribeFlagTarget)
                    {
                        if (m_Subscriptions[Subscriber.HandlerExecution].ContainsKey(subscribeFlagTarget))
                        {
                            m_Subscriptions[Subscriber.HandlerExecution][subscribeFlagTarget] += Subscriber.Handler;
                        }
                        else
                        {
                            m_Subscriptions[Subscriber.HandlerExecution][subscribeFlagTarget] = Subscriber.Handler;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Each -= removes one occurrence of the handler. A member whose last handler is removed
        /// keeps its key mapped to null, which SubscriptionCount skips.
        /// </summary>
        public virtual void Unsubscribe(EventType UnsubscribeFrom, IEventSub Subscriber)
        {
            lock (m_Subscriptions)
            {
                foreach (var eType in Enum.GetValues(typeof(EventType)).Cast<EventType>().Distinct())
                {
                    EventType unsubscribeFlagTarget = eType;
                    if ((unsubscribeFlagTarget & UnsubscribeFrom) == unsubscribeFlagTarget &&
                        m_Subscriptions[Subscriber.HandlerExecution].ContainsKey(unsubscribeFlagTarget))
                    {
                        m_Subscriptions[Subscriber.HandlerExecution][unsubscribeFlagTarget] -= Subscriber.Handler;
                    }
                }
            }
        }

        public virtual void Publish(object Sender, Event Payload)
        {
            if (HasAlreadyPublished(Payload)) { return; }
            PublishToSubscribers(Sender, Payload);
        }

        /// <summary>
        /// Counts delegates, not subscribers: one handler registered under three members counts
        /// three times.
        /// </summary>
        public virtual int SubscriptionCount
        {
            get
            {
                lock (m_Subscriptions)
                {
                    int count = 0;
                    foreach (var subscriptionType in m_Subscriptions.Keys)
                    {
                        foreach(var et in m_Subscriptions[(ExecutionType)subscriptionType].Keys)
                        {
                            EventHandler handler = m_Subscriptions[(ExecutionType)subscriptionType][et];
                            if (handler != null)
                                count += handler.GetInvocationList().Length;
                        }
                    }
                    return count;
                }
            }
        }

        public Guid ID
        {
            get { return this.m_ID; }
        }
    }
}
