/*
 * Runs either a removal of chosen stored items or a database shrink on a background thread, picked
 * by a flag in the work argument. Progress goes out through ReportProgress, and a cancel request
 * stops removal between items.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.ComponentModel;
using Valvabex.StorageManager.Contracts;

namespace StorageBrowser
{
	public class DeleteWorker : BackgroundWorker
	{
		Valvabex.StorageManager.Client m_storageMgr;

		const string FileExtension = ".xml";

		public DeleteWorker(Valvabex.StorageManager.Client storageMgr)
		{
			m_storageMgr = storageMgr;
			WorkerSupportsCancellation = true;
			WorkerReportsProgress = true;
			DoWork += new DoWorkEventHandler(DeleteWorker_DoWork);
		}

		void DeleteWorker_DoWork(object sender, DoWorkEventArgs e)
		{
            // Item2 true means shrink, and Item1 is then ignored; false removes each ID in Item1.
            var args = (Tuple<IEnumerable<IStoredID>, bool>) e.Argument;
            var items = args.Item1;
            if (args.Item2)
            {
                Shrink();
            }
            else
            {
                Delete(items);
            }
        }

		void Delete(IEnumerable<IStoredID> items)
		{
			var totalItems = items.Count();
			var index = 0;
			foreach (IStoredID id in items)
			{
				if (CancellationPending) return;
				m_storageMgr.Remove(id.ID);

				// Percent done before the current item, so with 4 items this reports 0, 25, 50 and
				// 75; an empty list never enters the loop, so nothing is divided by zero.
				var progress = ((double)index / (double)totalItems) * 100.0;
				ReportProgress((int) progress);
				++index;
			}
		}

		void Shrink()
	    {
		    ReportProgress(10);
            m_storageMgr.ShrinkDatabase();
		    ReportProgress(100);
	    }
	}
}
