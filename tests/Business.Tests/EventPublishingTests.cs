/*
 * Each test builds its own hub, multiplexer or log, publishes events and checks what the recording
 * subscribers got or what the notification waits report. The tests cover type filtering, links
 * between multiplexers, parsing into a finalized-task callback, duplicate suppression, subscribing
 * from inside a handler, combined type flags and log replacement. Subscribers are registered
 * before any publish, because the asserts read the received lists as soon as Publish returns.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Valvabex.Generics;
using Valvabex.Generics.Business;
using Valvabex.Generics.Business.Events;
using Valvabex.Metadata;
using Xunit;

namespace Business.Tests
{
	/// <summary>
	/// Appends each payload it is handed, in arrival order; as a synchronous handler it has filled
	/// Received by the time Publish returns, so the tests read it without waiting.
	/// </summary>
	class Recorder : EventSub
	{
		public readonly List<Event> Received = new List<Event>();
		public Recorder() { HandlerExecution = ExecutionType.SyncHandler; }
		protected override void EventHandler(object Sender, EventType Type, Event Payload) { Received.Add(Payload); }
	}

	public class EventPublishingTests
	{
		[Fact]
		public void DataPublishedByScriptReachesAuditSubscriberOnce()
		{
			// ScriptEvents publishes DataAcquisitionInfo, the engine's data handler subscribes to Audit.
			var hub = new EventPubHub();
			var sub = new Recorder();
			hub.Subscribe(EventType.Audit, sub);

			// The Message event published next is the control: only one event may reach the Audit
			// subscriber.
			hub.Publish(this, new Event(EventType.DataAcquisitionInfo, WorkflowStatus.Running, new TimeStampedMessage("reading")));
			hub.Publish(this, new Event(EventType.Message, WorkflowStatus.Running, new TimeStampedMessage("text")));

			Assert.Single(sub.Received);
			// The delivered event carries type Data, not the DataAcquisitionInfo it was published
			// as.
			Assert.Equal(EventType.Data, sub.Received[0].Type);
		}

		[Fact]
		public void LinkedMultiplexersDeliverBothWaysWithoutLooping()
		{
			var engine = new EventMultiplexer();
			var script = new EventMultiplexer();
			// The link is made once, from the engine side, yet the test expects events to cross it
			// in both directions.
			engine.Multiplex(script, EventMultiplexerFlow.Ascending);
			var onEngine = new Recorder();
			var onScript = new Recorder();
			engine.Subscribe(EventType.All, onEngine);
			script.Subscribe(EventType.All, onScript);

			script.Publish(this, new Event(EventType.Message, WorkflowStatus.Running, new TimeStampedMessage("up")));
			engine.Publish(this, new Event(EventType.Status, WorkflowStatus.Completed, new TimeStampedMessage("down")));

			// Two each: the one published on that side and the one that crossed the link; an event
			// echoed back across the link would raise a count to three.
			Assert.Equal(2, onEngine.Received.Count);
			Assert.Equal(2, onScript.Received.Count);
			// The engine waits for Completed after a synchronous run.
			Assert.True(engine.WorkflowNotifications.WaitOne(WorkflowStatus.Completed, TimeSpan.Zero));
		}

		/// <summary>
		/// Keeps the task ID handed to ProtocolFinalized so the test can compare it with the one it
		/// published.
		/// </summary>
		class FinalizedParser : EventSubParser
		{
			public Guid Finalized;
			public FinalizedParser() { HandlerExecution = ExecutionType.SyncHandler; }
			protected override void ProtocolFinalized(Guid taskID) { Finalized = taskID; }
		}

		[Fact]
		public void ParserReportsFinalizedTaskFromStatusEvent()
		{
			var hub = new EventPubHub();
			var parser = new FinalizedParser();
			hub.Subscribe(EventType.ProtocolFinalized, parser);
			var task = Guid.NewGuid();
			var content = new TimeStampedParameters(new ParameterList());
			// The task ID travels as a TaskID parameter of a Script event with Completed status,
			// although the parser subscribed to ProtocolFinalized.
			content.Parameters.AddAsParameter("TaskID", task);

			hub.Publish(this, new Event(EventType.Script, WorkflowStatus.Completed, content));

			Assert.Equal(task, parser.Finalized);
		}

		[Fact]
		public void PublishingTheSameEventTwiceDeliversOnce()
		{
			var hub = new EventPubHub();
			var sub = new Recorder();
			hub.Subscribe(EventType.Default, sub);
			var e = new Event(EventType.Exception, WorkflowStatus.Failure, new TimeStampedMessage("x"));

			hub.Publish(this, e);
			// The same instance published a second time is expected to be dropped, not delivered
			// again.
			hub.Publish(this, e);

			Assert.Single(sub.Received);
		}

		class Resubscriber : EventSub
		{
			public EventPubHub Hub;
			public readonly System.Threading.ManualResetEventSlim Done = new System.Threading.ManualResetEventSlim();
			public Resubscriber() { HandlerExecution = ExecutionType.AsyncHandler; }
			/// <summary>
			/// Subscribes on the hub that is currently publishing to it, then signals the test.
			/// </summary>
			protected override void EventHandler(object Sender, EventType Type, Event Payload) { Hub.Subscribe(EventType.Message, new Recorder()); Done.Set(); }
		}

		[Fact]
		public void AsyncHandlerMaySubscribeOnThePublishingHub()
		{
			var hub = new EventPubHub();
			var sub = new Resubscriber { Hub = hub };
			hub.Subscribe(EventType.Status, sub);

			// Publishing on another task and bounding the wait to ten seconds makes a deadlock
			// between publishing and subscribing fail the test instead of hanging it.
			System.Threading.Tasks.Task.Run(() => hub.Publish(this, new Event(EventType.Status, WorkflowStatus.Running, new TimeStampedMessage("go"))));

			Assert.True(sub.Done.Wait(TimeSpan.FromSeconds(10)));
		}

		[Fact]
		public void CombinedTypeIsDeliveredAndSignalsEachFlag()
		{
			var hub = new EventMultiplexer();
			var sub = new Recorder();
			hub.Subscribe(EventType.Message, sub);

			// The subscriber registered for Message alone still gets this Status | Message event,
			// once.
			hub.Publish(this, new Event(EventType.Status | EventType.Message, WorkflowStatus.Running, new TimeStampedMessage("both")));

			Assert.Single(sub.Received);
			// TimeSpan.Zero only passes if the flag was already signalled when Publish returned.
			Assert.True(hub.EventTypeNotifications.WaitOne(EventType.Message, TimeSpan.Zero));
			Assert.True(hub.WorkflowNotifications.WaitOne(WorkflowStatus.Running, TimeSpan.Zero));
		}

		[Fact]
		public void EventLoggedAgainReplacesOnlyItsOwnEntry()
		{
			var log = new EventLog();
			var first = new Event(EventType.Message, WorkflowStatus.Running, new TimeStampedMessage("first"));
			var second = new Event(EventType.Message, WorkflowStatus.Running, new TimeStampedMessage("second"));

			// An event logged again replaces its own earlier entry and no other.
			log.Publish(this, first);
			log.Publish(this, second);
			log.Publish(this, first);
			log.Publish(this, first);

			// first, second, first, first ends as second then first: each re-log of first moves
			// its single entry to the end, and second is neither removed nor duplicated.
			Assert.Equal(new[] { second.ID, first.ID }, log.Select(e => e.ID));
		}
	}
}
