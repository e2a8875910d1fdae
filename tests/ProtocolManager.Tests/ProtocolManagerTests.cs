/*
 * Runs Protocol Manager sessions end to end against the in-process hosts of the "Hosts"
 * collection. A session is opened on a simulator product stored for the test, IronPython protocols
 * are run, and tasks, results, events and limits are checked. Most tests chain StoreSimulator,
 * Initiate, RunToEnd and Close in that order, and each test uses its own product because a product
 * can be claimed by one session at a time. Each task is removed after its result is read, since
 * the test configuration counts tasks against a limit until they are removed. EchoExportProxy is
 * made available through the assembly added to the product's list, and it is reached from the
 * export test.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using Valvabex.Generics;
using Valvabex.Generics.Business;
using Valvabex.Generics.Collections;
using Valvabex.Metadata;
using Valvabex.Products;
using Valvabex.Protocols;
using Valvabex.ProtocolManager;
using Valvabex.ProtocolManager.Contracts;
using Valvabex.Results;
using Valvabex.Sessions;
using Valvabex.StorageManager.Contracts;
using Xunit;
using Protocol = Valvabex.Protocols.Protocol;
using Product = Valvabex.Products.Product;
using Result = Valvabex.Results.Result;

namespace ProtocolManager.Tests
{
	/// <summary>
	/// The simulator product's exporter plug-in (the product lists this assembly): the stored result's echo as text
	/// </summary>
	public class EchoExportProxy : ExportProxy
	{
		/// <summary>
		/// Retrieves the object from the Storage Manager by ObjectID and reads it as a Result. It
		/// returns that result's returned "echo" parameter as UTF-8 bytes, named after the result
		/// with ".txt" appended.
		/// </summary>
		public override ExportData Export(Guid ExporterID, Guid TypeID, Guid ObjectID, ParameterList ExportParameters = null)
		{
			StoredItem item;
			new Valvabex.StorageManager.Client().Retrieve(ObjectID, out item);
			var result = item.As<Result>();
			return new ExportData() { Name = result.Name + ".txt", Data = Encoding.UTF8.GetBytes(result.Metadata.Execution.ReturnedParameters["echo"].AsString) };
		}
	}

	/// <summary>
	/// Collects the events of the types it subscribed to
	/// </summary>
	class Collector : EventSub
	{
		/// <summary>
		/// EventHandler adds to this list while the test thread reads it in SpinUntil, hence a
		/// thread-safe list.
		/// </summary>
		public readonly ThreadSafeList<Event> Received = new ThreadSafeList<Event>();
		protected override void EventHandler(object Sender, EventType Type, Event Payload) { Received.Add(Payload); }
	}

	[Collection("Hosts")]
	public class ProtocolManagerTests
	{
		/// <summary>
		/// Emits a message event and sets echo. With name "World", echo becomes "hello World",
		/// which the first test asserts.
		/// </summary>
		const string Echo = "Runtime.Events.Message('hello ' + str(name))\necho = 'hello ' + str(name)\n";
		/// <summary>
		/// 600 iterations of 0.1 s each give a run of about a minute, calling
		/// Runtime.Control.Execute() on every pass. The abort test cancels it after one second.
		/// </summary>
		const string Loop = "import time\nfor i in range(600):\n    Runtime.Control.Execute()\n    time.sleep(0.1)\n";

		/// <summary>A simulator (PortSim) product of its own in storage, listing this assembly among its plug-ins</summary>
		static Product StoreSimulator(string Name)
		{
			// Starts from the platform's PortSim product, then gives it a new ID and the test's
			// name so that each test owns a separate product.
			var product = (Product)ProductFactory.GetPlatformProduct("PortSim");
			product.ID = Guid.NewGuid();
			product.Name = Name;
			// Appends this test assembly's name to the product's "Assemblies" runtime property and
			// keeps the existing entries.
			product.RuntimeProperties["Assemblies"].Value = product.RuntimeProperties["Assemblies"].AsTypeOf<string[]>()
				.Concat(new[] { typeof(EchoExportProxy).Assembly.GetName().Name }).ToArray();
			var storage = new Valvabex.StorageManager.Client();
			storage.Store(new StoredItem(product));
			storage.Disconnect();
			return product;
		}

		static Protocol Echoing(string Name)
		{
			var protocol = (Protocol)ProtocolFactory.GetFromCode("Echo", "echoes name", Echo, ProtocolType.IronPython);
			// name is the script's input. echo starts empty, and after the run the tests read it
			// from ReturnedParameters with the value the script set.
			protocol.MetaData.Execution.RequiredParameters.AddOrReplace(new Parameter() { Name = "name", Value = Name });
			protocol.MetaData.Execution.RequiredParameters.AddOrReplace(new Parameter() { Name = "echo", Value = "" });
			return protocol;
		}

		static Client Initiate(Product OnProduct)
		{
			var client = new Client();
			Guid id;
			SessionStatus status;
			// The session ID and status returned here are discarded. The test reads the ID later
			// from client.SessionID.
			client.Connect(new SessionProperties() { ManagedProduct = OnProduct }, out id, out status);
			return client;
		}

		static Guid RunToEnd(Client Session, Protocol ToRun)
		{
			Guid task;
			Session.Execute(ToRun, out task);
			// Polls every 200 ms for up to 60 s until the task's entry in the session's task list
			// is no longer active. A task not yet listed keeps the loop going, and running out of
			// time fails the assert.
			Assert.True(SpinWait.SpinUntil(() =>
			{
				Thread.Sleep(200);
				TaskList tasks;
				Session.EnumerateTasks(out tasks);
				return tasks.Keys.OfType<TaskID>().Any(t => t.ID == task && !t.IsActive);
			}, TimeSpan.FromSeconds(60)));
			return task;
		}

		static void Close(Client Session)
		{
			// Terminate ends the session before Disconnect closes the client's connection.
			Session.Terminate();
			Session.Disconnect();
		}

		[Fact]
		public void SessionRunsAProtocolReturnsItsResultAndTerminates()
		{
			var client = Initiate(StoreSimulator("PM job product"));
			var task = RunToEnd(client, Echoing("World"));

			Result result;
			client.Retrieve(task, out result);
			Assert.Equal("hello World", result.Metadata.Execution.ReturnedParameters["echo"].AsString);
			Assert.Null(result.Metadata.Execution.ThrownException);
			client.Remove(task);

			// The session ID is saved before Terminate, and afterwards the session list must no
			// longer contain it.
			var session = client.SessionID;
			client.Terminate();
			SessionContexts sessions;
			client.EnumerateSessions(out sessions);
			Assert.False(sessions.ContainsKey(session));
			client.Disconnect();
		}

		[Fact]
		public void ProtocolWithoutMetricsIsProfiledAndRun()
		{
			var client = Initiate(StoreSimulator("PM unprofiled product"));
			var protocol = Echoing("unprofiled");
			// With Metrics cleared, the protocol has to be profiled before it runs, and it must
			// still return the same echo.
			protocol.MetaData.Execution.Metrics = null;
			var task = RunToEnd(client, protocol);

			Result result;
			client.Retrieve(task, out result);
			Assert.Equal("hello unprofiled", result.Metadata.Execution.ReturnedParameters["echo"].AsString);
			client.Remove(task);
			Close(client);
		}

		[Fact]
		public void AbortedTaskEndsWithItsCancellation()
		{
			var client = Initiate(StoreSimulator("PM abort product"));
			// no profiling run (ProductOffline): the task runs at once and can be aborted
			var loop = (Protocol)ProtocolFactory.GetFromCode("Loop", "runs a minute", Loop, ProtocolType.IronPython);
			loop.Attributes |= ProtocolAttributes.ProductOffline;
			Guid task;
			client.Execute(loop, out task);
			// One second gives the loop time to start before the abort.
			Thread.Sleep(1000);
			client.Abort(task);

			Assert.True(SpinWait.SpinUntil(() =>
			{
				Thread.Sleep(200);
				TaskList tasks;
				client.EnumerateTasks(out tasks);
				// Single throws if the task is absent, so the task must stay listed until it ends.
				return tasks.Keys.OfType<TaskID>().Single(t => t.ID == task).IsActive == false;
			}, TimeSpan.FromSeconds(20)));
			Result result;
			client.Retrieve(task, out result);
			// The aborted task's result records OperationCanceledException by its type name.
			Assert.Equal(nameof(OperationCanceledException), result.Metadata.Execution.ThrownException.TypeName);
			client.Remove(task);
			Close(client);
		}

		[Fact]
		public void RetrievedResultIsExportedThroughTheResultManager()
		{
			var product = StoreSimulator("PM export product");
			var client = Initiate(product);
			var task = RunToEnd(client, Echoing("export"));
			Result result;
			client.Retrieve(task, out result);
			client.Remove(task);
			Close(client);

			// as PAdmin -result <file> -export <exporter> does: store the result, export it by its type and id
			var storage = new Valvabex.StorageManager.Client();
			// Registers an exporter whose proxy is EchoExportProxy, named by its full type name.
			// The Result Manager is then asked to export through it for the given product.
			var exporter = new ExporterMetadata("Echo text", typeof(EchoExportProxy).FullName, fileExtension: ".txt");
			storage.Store(new StoredItem(exporter));
			// The result read from the Protocol Manager is stored as an ordinary item, so the
			// proxy can retrieve it by stored.ID.
			var stored = new StoredItem(result, StoredItemAttributes.Default);
			storage.Store(stored);
			var export = new Valvabex.ResultManager.Client().Export(product, exporter.ID, stored.TypeID, stored.ID);
			storage.Disconnect();

			Assert.Equal("hello export", Encoding.UTF8.GetString(export.Data));
		}

		[Fact]
		public void TaskBeyondTheConcurrencyLimitIsRefused()
		{
			// the test configuration allows 2 tasks until they are removed
			var client = Initiate(StoreSimulator("PM limit product"));
			// Both tasks have finished but are still counted because they have not been removed,
			// so with a limit of 2 the third Execute throws.
			var first = RunToEnd(client, Echoing("one"));
			var second = RunToEnd(client, Echoing("two"));

			Guid third;
			var refused = Assert.ThrowsAny<Exception>(() => client.Execute(Echoing("three"), out third));
			Assert.Contains("Maximum concurrent tasks", refused.Message);

			client.Remove(first);
			client.Remove(second);
			Close(client);
		}

		[Fact]
		public void OtherClientIsNotHeldUpByASynchronousRunOrABusySession()
		{
			var first = Initiate(StoreSimulator("PM sync product"));
			var other = Initiate(StoreSimulator("PM other product"));
			// Each pass below keeps the first client busy for about 6 s. One second in, the other
			// client's EnumerateTasks is timed and must return within 3 s.
			var sync = Napping(); sync.Attributes |= ProtocolAttributes.SYNCHRONOUS;
			Guid busy = Guid.Empty;
			// a synchronous run, then a run that waits for its session to end another task
			foreach (var waiting in new[] { sync, Echoing("busy") })
			{
				if (waiting != sync)
					first.Execute(Napping(), out busy);
				Guid task = Guid.Empty;
				// Execute runs on a pool thread because it can block, both for the synchronous nap
				// and for the run that waits on a busy session.
				var run = System.Threading.Tasks.Task.Run(() => first.Execute(waiting, out task));
				Thread.Sleep(1000);
				var watch = System.Diagnostics.Stopwatch.StartNew();
				TaskList tasks;
				other.EnumerateTasks(out tasks);
				// The elapsed time is the failure message, so a failure shows how long the other
				// client was held up.
				Assert.True(watch.Elapsed < TimeSpan.FromSeconds(3), watch.Elapsed.ToString());
				// Waits for the blocked Execute so that its task ID has been set before Remove.
				run.Wait();
				first.Remove(task);
			}
			// The napping task started on the second pass is removed last.
			first.Remove(busy);
			Close(first);
			Close(other);
		}

		static Protocol Napping()
		{
			// A six second sleep outlasts both the one second delay and the 3 s bound above.
			var nap = (Protocol)ProtocolFactory.GetFromCode("Nap", "sleeps 6 s", "import time\ntime.sleep(6)\n", ProtocolType.IronPython);
			nap.Attributes |= ProtocolAttributes.ProductOffline;
			return nap;
		}

		[Fact]
		public void ProductInASessionCannotBeClaimedByAnother()
		{
			var product = StoreSimulator("PM claimed product");
			var first = Initiate(product);

			// A second session on the same product is refused with a message containing "already
			// in progress".
			var refused = Assert.ThrowsAny<Exception>(() => Initiate(product));
			Assert.Contains("already in progress", refused.Message);

			Close(first);
		}

		[Fact]
		public void SubscriberReceivesTheSessionsEvents()
		{
			var client = Initiate(StoreSimulator("PM events product"));
			var messages = new Collector();
			var terminated = new ManualResetEvent(false);
			// Both subscriptions are made before the run. The message subscriber catches the Echo
			// script's event, and the termination handler signals when Close ends the session.
			client.Events.EventLog.Subscribe(EventType.Message, messages);
			client.Events.OnSessionTermination += (PClient, Request, Data) => terminated.Set();

			client.Remove(RunToEnd(client, Echoing("events")));
			// The script's message arrives as a TimeStampedMessage with the text "hello events",
			// and the test polls for it for up to 10 s.
			Assert.True(SpinWait.SpinUntil(() => messages.Received.Any(e => (e.Content as TimeStampedMessage)?.Message == "hello events"), TimeSpan.FromSeconds(10)));

			Close(client);
			// The termination notice must arrive within 10 s of Close.
			Assert.True(terminated.WaitOne(TimeSpan.FromSeconds(10)));
		}
	}
}
