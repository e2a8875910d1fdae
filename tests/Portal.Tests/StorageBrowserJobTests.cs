/*
 * Drives the storage browser's view model against a Storage Manager started in process, and checks
 * export, duplicate, import, abort and a type change during an export. Each test runs inside
 * WithStorageManager, which installs InOrder as the current SynchronizationContext, so callbacks
 * posted to it run one at a time under its lock. The test thread reads the view model only through
 * WaitFor, which takes the same lock, so every read falls between two handlers. A test can hold
 * that lock itself to make two calls before any handler posted meanwhile can run.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using StorageBrowser;
using Valvabex.StorageManager;
using Valvabex.StorageManager.Contracts;
using Valvabex.StorageManager.Impl;
using Xunit;

namespace Portal.Tests
{
    public class StorageBrowserJobTests
    {
        /// <summary>
        /// This one instance is shared by WaitFor, WithStorageManager and the tests' lock blocks.
        /// Its monitor is what orders the handlers against the test's reads and its paired calls.
        /// </summary>
        readonly InOrder m_inOrder = new InOrder();

        /// <summary>Polls the view model between two of its handlers.</summary>
        void WaitFor(Func<bool> condition)
        {
            // Each wait has a 60 second deadline, and each failed check sleeps 50 ms, so a wait
            // makes at most about 1200 checks before the assertion fails.
            var until = DateTime.Now.AddSeconds(60);
            while (!m_inOrder.Read(condition))
            {
                // The deadline is checked only after a failed read, so a condition that is already
                // true returns at once.
                Assert.True(DateTime.Now < until, "timed out");
                Thread.Sleep(50);
            }
        }

        /// <summary>
        /// Runs the workers' progress and completion handlers one at a time, in order, as the WPF
        /// dispatcher would; a worker started from a handler (the reload after Duplicate or Import)
        /// reports through it too, as it does on the dispatcher's thread.
        /// </summary>
        class InOrder : SynchronizationContext
        {
            /// <summary>
            /// Runs the callback at once on the posting thread instead of queueing it. The lock
            /// makes posts from different threads wait for each other. Monitor locks are reentrant,
            /// so a post made on the same thread from inside a handler runs nested instead of
            /// deadlocking.
            /// </summary>
            public override void Post(SendOrPostCallback d, object state)
            {
                lock (this)
                {
                    // Current is set to this context while the callback runs, so anything the
                    // handler starts sees InOrder. The previous context is restored in finally
                    // even if the callback throws.
                    var outer = Current;
                    SetSynchronizationContext(this);
                    try { d(state); }
                    finally { SetSynchronizationContext(outer); }
                }
            }
            /// <summary>
            /// Evaluates the condition under the same lock as Post, so it never sees the view model
            /// halfway through a handler.
            /// </summary>
            public bool Read(Func<bool> condition) { lock (this) return condition(); }
        }

        /// <summary>Runs a job with a Storage Manager up and its handlers in order, as the browser's.</summary>
        void WithStorageManager(Action<Client> job)
        {
            var host = new StorageManagerService(false);
            // The host is started before the client connects and is stopped in finally, so a
            // failing job still stops it.
            host.Start();
            // The test thread's own context is saved before InOrder is installed, so anything
            // created inside the job that reads SynchronizationContext.Current gets InOrder.
            var context = SynchronizationContext.Current;
            SynchronizationContext.SetSynchronizationContext(m_inOrder);
            try
            {
                var client = new Client();
                client.Connect();
                job(client);
            }
            finally
            {
                // Puts back the saved context so that later code on this thread does not keep
                // InOrder.
                SynchronizationContext.SetSynchronizationContext(context);
                host.Stop();
            }
        }

        [Fact]
        public void StorageBrowser_ExportsDuplicatesAndImportsThroughTheStorageManager()
        {
            WithStorageManager(client =>
            {
                // A fresh GUID in the name keeps this test's items apart from anything else in the
                // volume. The later waits and the cleanup match on this name as a prefix.
                var name = "browser job " + Guid.NewGuid();
                var item = new StoredItem((object)new Patch() { Name = name }) { ID = Guid.NewGuid(), Name = name };
                client.Store(item);

                // The browser's start after a volume is chosen: types are read, a type chosen, its items listed.
                var browser = new MainViewModel(client);
                Exception workerError = null;
                // Worker errors are captured here instead of being thrown on this thread. They are
                // checked only at the end with Assert.Null.
                browser.WorkerException += (s, e) => workerError = e.Item;
                browser.Initialize();
                browser.SelectedType = browser.Types.Single(t => t.ID == item.TypeID);
                // Both parts are required: the view model must be idle and its list must contain
                // the stored item.
                WaitFor(() => !browser.IsBusy && browser.Items.Any(i => i.ID == item.ID));
                browser.SelectedItems = browser.Items.Where(i => i.ID == item.ID).ToList();
                Assert.Equal(name, browser.SelectedObject.StoredItem.Name);

                var folder = Path.Combine(Path.GetTempPath(), "browser-export-" + Guid.NewGuid());
                Directory.CreateDirectory(folder);
                browser.Export(folder);
                // Completion is judged by an .xml file appearing in a folder that had a fresh name
                // and was empty when created.
                WaitFor(() => !browser.IsBusy && Directory.GetFiles(folder, "*.xml").Any());

                browser.Duplicate(2);
                // The original plus two copies gives three items whose names start with the test
                // name, and one of the copies carries the suffix " - copy 2".
                WaitFor(() => !browser.IsBusy && browser.Items.Count(i => i.Name?.StartsWith(name) == true) == 3);
                Assert.Contains(browser.Items, i => i.Name == name + " - copy 2");

                // The original is removed before the import, so the later Retrieve by its ID can
                // succeed only through the exported file.
                client.Remove(item.ID);
                browser.Import(Directory.GetFiles(folder), "");
                WaitFor(() => !browser.IsBusy);
                // The folder is deleted only after the import has finished.
                Directory.Delete(folder, true);

                Assert.Null(workerError);
                client.Retrieve(item.ID, out var imported);
                Assert.Equal(name, imported.Name);
                // Cleanup lists the type under Guid.Empty and removes every item with this test's
                // name prefix, including the copies and the reimported original.
                client.Enumerate(new EnumerationCriteria(Guid.Empty, item.TypeID), out var stored);
                foreach (var id in stored.Values.Where(i => i.Name?.StartsWith(name) == true).Select(i => i.ID).ToList())
                    client.Remove(id);
            });
        }

        [Fact]
        public void StorageBrowser_AbortStopsADuplicateAndADeleteRun()
        {
            WithStorageManager(client =>
            {
                var name = "browser abort " + Guid.NewGuid();
                var item = new StoredItem((object)new Patch() { Name = name }) { ID = Guid.NewGuid(), Name = name };
                client.Store(item);
                // Three more items with the same name make four in all, which the listing wait
                // below counts exactly.
                for (var n = 1; n < 4; n++)
                    client.Store(new StoredItem((object)new Patch() { Name = name }) { ID = Guid.NewGuid(), Name = name });
                // Counts this test's items from the store itself, not from the view model.
                Func<List<Guid>> stored = () =>
                {
                    client.Enumerate(new EnumerationCriteria(Guid.Empty, item.TypeID), out var list);
                    return list.Values.Where(i => i.Name?.StartsWith(name) == true).Select(i => i.ID).ToList();
                };

                var browser = new MainViewModel(client);
                browser.Initialize();
                browser.SelectedType = browser.Types.Single(t => t.ID == item.TypeID);
                WaitFor(() => !browser.IsBusy && browser.Items.Count(i => i.Name == name) == 4);
                browser.SelectedItems = browser.Items.Where(i => i.Name == name).ToList();

                // The abort comes before the first progress report is handled, so at most one
                // copy is stored and at most one item removed.
                lock (m_inOrder) { browser.Duplicate(4); browser.Abort(); }
                WaitFor(() => !browser.IsBusy);
                // From 4 items, a duplicate of 4 copies that is aborted after at most one stored
                // copy leaves 4 or 5.
                Assert.InRange(stored().Count, 4, 5);
                lock (m_inOrder) { browser.Delete(); browser.Abort(); }
                WaitFor(() => !browser.IsBusy);
                // The delete covers the four selected items, and at most one of them is removed.
                // Starting from 4 or 5 items, the count therefore ends between 3 and 5.
                Assert.InRange(stored().Count, 3, 5);

                // Removes whatever is left, whether or not a copy was made or a deletion happened.
                foreach (var id in stored())
                    client.Remove(id);
            });
        }

        [Fact]
        public void StorageBrowser_ListsTheTypeChosenWhileAnExportRuns()
        {
            WithStorageManager(client =>
            {
                var name = "browser type " + Guid.NewGuid();
                var patch = new StoredItem((object)new Patch() { Name = name }) { ID = Guid.NewGuid(), Name = name };
                // This second item has the same name but another stored type, so Types must offer
                // its type as a separate entry for Single to find.
                var other = new StoredItem((object)new StorageVolumeParameters(name)) { ID = Guid.NewGuid(), Name = name };
                client.Store(patch);
                client.Store(other);

                var browser = new MainViewModel(client);
                browser.Initialize();
                browser.SelectedType = browser.Types.Single(t => t.ID == patch.TypeID);
                WaitFor(() => !browser.IsBusy && browser.Items.Any(i => i.ID == patch.ID));
                browser.SelectedItems = browser.Items.Where(i => i.ID == patch.ID).ToList();

                // The other type is chosen before the export's completion reaches the dispatcher.
                var folder = Path.Combine(Path.GetTempPath(), "browser-export-" + Guid.NewGuid());
                Directory.CreateDirectory(folder);
                // Both calls are made while the test holds the lock, so no handler can run between
                // them. The type change is therefore made before the export's completion is
                // handled.
                lock (m_inOrder)
                {
                    browser.Export(folder);
                    browser.SelectedType = browser.Types.Single(t => t.ID == other.TypeID);
                }
                // The check is that the item of the type chosen last is listed once the browser is
                // idle after the export.
                WaitFor(() => !browser.IsBusy && browser.Items.Any(i => i.ID == other.ID));
                Directory.Delete(folder, true);

                client.Remove(patch.ID);
                client.Remove(other.ID);
            });
        }
    }
}
