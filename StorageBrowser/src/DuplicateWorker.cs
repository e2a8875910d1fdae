/*
 * Runs on a background thread to store numbered copies of one stored item. The worker argument
 * must be a tuple of item IDs and a copy count. Only the first item is retrieved, and each copy
 * gets a new ID and a numbered name before it is stored and progress is reported.
 */
namespace StorageBrowser
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Linq;
    using Valvabex.StorageManager.Contracts;
    using Valvabex.StorageManager;
    using Valvabex.Generics;
    using Valvabex.Utilities.StorageBrowser.Properties;

    public class DuplicateWorker : BackgroundWorker
    {
        private readonly Client m_storageMgr;

        public DuplicateWorker(Client storageMgr)
        {
            m_storageMgr = storageMgr;

            WorkerSupportsCancellation = true;
            WorkerReportsProgress = true;

            DoWork += DeleteWorker_DoWork;
        }

        private void DeleteWorker_DoWork(object sender, DoWorkEventArgs e)
        {
            // Any other argument shape throws InvalidCastException here.
            var argument = (Tuple<IEnumerable<IStoredID>, int>)e.Argument;

            var items = argument.Item1;
            var count = argument.Item2;

            Duplicate(items, count);
        }

        private void Duplicate(IEnumerable<IStoredID> items, int count)
        {
            // An empty sequence throws here, and any items after the first are ignored.
            var itemToDuplicate = items.First();

            m_storageMgr.Retrieve(itemToDuplicate.ID, out var result);

            for (var i = 1; i <= count; ++i)
            {
                if (CancellationPending) return;
                // The same retrieved object is reused on every pass, so its ID and name are
                // overwritten before each store.
                result.ID = Guid.NewGuid();
                result.Name = $"{itemToDuplicate.Name} - copy {i}";

                m_storageMgr.Store(result);

                // With a count of 4, copies 1 to 4 report 25, 50, 75 and 100.
                var progress = ((double)i / count) * 100.0;

                ReportProgress((int)progress);
            }
        }
    }
}
