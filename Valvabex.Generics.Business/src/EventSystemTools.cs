/*
 * Interfaces for a publish/subscribe event system. Events carry a type, a workflow status,
 * timestamped content and a trail of GUIDs; subscribers supply a handler and the way it executes;
 * hubs register subscribers by EventType. Multiplexers combine every one of these roles and can be
 * linked to other multiplexers in half- or full-duplex flow.
 */
using System;
using System.Collections.Generic;
using Valvabex.Metadata;

namespace Valvabex.Generics.Business
{
	public interface IEvent : ITimeStamped, ICloneable, IIdentifiable
	{
		EventType Type { get; }
		WorkflowStatus Status { get; }
		ITimeStamped Content { get; }
		List<Guid> PublishTrail { get; }
	}

	public interface IEventSub
	{
		EventHandler Handler { get; }
		ExecutionType HandlerExecution { get; }
	}

	public interface IEventPub : IIdentifiable
	{
		void Publish(object Sender, Event Payload);
	}

	public interface IEventPubHub : IEventPub, IEventHub
	{
	}

	public interface IEventHub
	{
		/// <summary>
		/// EventType is a flags enum, so a single call can cover several event bits.
		/// </summary>
		void Subscribe(EventType SubscribeTo, IEventSub Subscriber);
		void Unsubscribe(EventType UnsubscribeFrom, IEventSub Subscriber);
		int SubscriptionCount { get; }
	}

	public enum EventMultiplexerFlow
	{
		HalfDuplex, FullDuplex,
		/// <summary>
		/// Ascending links a source hub into this one both ways, as FullDuplex does.
		/// </summary>
		Ascending = FullDuplex
	}

	public interface IEventMultiplexer : IEventSub, IEventPubHub, IEventPub, IIdentifiable, IEventHub
	{
		void Multiplex(IEventMultiplexer Multiplexer, EventMultiplexerFlow Flow);
		void Unmultiplex(IEventMultiplexer Multiplexer);
		int MultiplexerCount { get; }
		EventNotifications<WorkflowStatus> WorkflowNotifications { get; }
		EventNotifications<EventType> EventTypeNotifications { get; }
	}
}
