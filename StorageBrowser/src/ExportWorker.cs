/*
 * Writes each chosen stored item to its own .xml file in a target folder on a background thread,
 * reporting percent progress and stopping between items when cancelled.
 */
using System;
using System.ComponentModel;
using System.Collections.Generic;
using System.Linq;
using Valvabex.StorageManager.Contracts;
using Valvabex.Generics;
using Valvabex.Generics.Extensions;

namespace StorageBrowser
{
	public class ExportWorker : BackgroundWorker
	{
		const string FileExtension = ".xml";

		readonly Valvabex.StorageManager.Client m_storageMgr;

		public ExportWorker(Valvabex.StorageManager.Client storageMgr)
		{
			m_storageMgr = storageMgr;
			WorkerSupportsCancellation = true;
			WorkerReportsProgress = true;
			DoWork += new DoWorkEventHandler(ExportWorker_DoWork);
		}

		void ExportWorker_DoWork(object sender, DoWorkEventArgs e)
		{
			// Item1 is the target folder and Item2 the IDs to write, as built by
			// MainViewModel.Export.
			var args = (Tuple<string, IEnumerable<IStoredID>>) e.Argument;

			var totalItems = args.Item2.Count();
			var index = 0;
			foreach (IStoredID id in args.Item2)
			{
				if (CancellationPending) return;
				var nm = string.Format("{0}-{1}", id.Name, id.ID);
				// Name and ID are joined before ToSafeFilename, so items that share a name are
				// told apart by their ID: folder C:\out and name Alpha give C:\out\ plus the safe
				// form of "Alpha-" and the ID, plus ".xml".
				var filename = string.Format("{0}\\{1}{2}", args.Item1, nm.ToSafeFilename(), FileExtension);

				StoredItem item;
				m_storageMgr.Retrieve(id.ID, out item);
				Valvabex.Generics.Serialization.ToFile(filename, item);

				var progress = ((double)index / (double)totalItems) * 100.0;
				ReportProgress((int)progress);
				++index;
			}
		}
	}
}
