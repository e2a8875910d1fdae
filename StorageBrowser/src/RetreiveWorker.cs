/*
 * Loads the entries of one type on a background thread in name order and hands each one to the UI
 * thread as the user state of ReportProgress; the ProgressChanged handler turns it into an
 * ItemRetreived event. Cancellation stops the loop and marks the run as cancelled.
 */
using System;
using System.ComponentModel;
using System.Linq;
using Valvabex.StorageManager.Contracts;

namespace StorageBrowser
{
	public class RetreiveWorker : BackgroundWorker
	{
		public event EventHandler<IStoredID> ItemRetreived;
		Valvabex.StorageManager.Client m_storageMgr;

		public RetreiveWorker(Valvabex.StorageManager.Client storageMgr)
		{
			m_storageMgr = storageMgr;
			WorkerSupportsCancellation = true;
			WorkerReportsProgress = true;
			DoWork += new DoWorkEventHandler(RetreiveWorker_DoWork);
			ProgressChanged += new ProgressChangedEventHandler(RetreiveWorker_ProgressChanged);
		}

		void RetreiveWorker_ProgressChanged(object sender, ProgressChangedEventArgs e)
		{
			RaiseEvent(e.UserState as IStoredID);
		}

		void RetreiveWorker_DoWork(object sender, DoWorkEventArgs e)
		{
			// The argument is the type ID passed by MainViewModel.RetreiveItems.
			var typeId = (Guid)e.Argument;
			var cancel = false;
			EnumerationCriteria enumCrit = new EnumerationCriteria(Guid.Empty, typeId);
			StoredIDList entries;
			m_storageMgr.Enumerate(enumCrit, out entries);
			var totalItems = entries.Count;
			int index = 0;
			foreach (IStoredID entry in entries.Values.OrderBy(s => s.Name))
			{
				if (CancellationPending)
				{
					cancel = true;
					break;
				}
				// With 4 entries the reported percents are 0, 25, 50 and 75.
				var progress = ((double)index / (double)totalItems) * 100.0;
				ReportProgress((int)progress, entry);
				++index;
			}
			e.Cancel = cancel;
		}

		void RaiseEvent(IStoredID item)
		{
			if (ItemRetreived != null)
			{
				ItemRetreived(this, new EventArgs<IStoredID>(item));
			}
		}
	}
}
