/*
 * Loads files picked by the user on a background thread and puts them into storage: .xml files
 * become single stored items, and .package files are handed to the storage client's package
 * import. Both kinds are read with the optional passphrase, and progress and cancellation work per
 * file.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using Valvabex.Generics;
using Valvabex.Generics.Extensions;
using Valvabex.Metadata;
using Valvabex.StorageManager.Contracts;

namespace StorageBrowser
{
    public class ImportWorker : BackgroundWorker
    {
        readonly Valvabex.StorageManager.Client m_storageMgr;

        public ImportWorker(Valvabex.StorageManager.Client storageMgr)
        {
            m_storageMgr = storageMgr;
            WorkerSupportsCancellation = true;
            WorkerReportsProgress = true;
            DoWork += new DoWorkEventHandler(ImportWorker_DoWork);
        }

        void ImportWorker_DoWork(object sender, DoWorkEventArgs e)
        {
            // The argument comes from MainViewModel.Import as the file paths and the passphrase.
            var args = e.Argument as Tuple<IEnumerable<String>, String>;
            var paths = args.Item1;
            // A blank or whitespace passphrase is turned into null before it reaches FromFile.
            var passphrase = string.IsNullOrWhiteSpace(args.Item2) ? null : args.Item2;
            var totalItems = paths.Count();
            var index = 0;
            foreach (var file in paths)
            {
                if (CancellationPending) return;
                StoredItem item;
                var extension = Path.GetExtension(file);
                // Lowercasing lets ".XML" match too; any other extension is skipped but still
                // counts toward progress.
                switch (extension.ToLower())
                {
                    case ".xml":
                        item = Valvabex.Generics.Serialization.FromFile<StoredItem>(file, passphrase);
                        m_storageMgr.Store(item);
                        break;
                    case ".package":
                        var package = Valvabex.Generics.Serialization.FromFile<Package>(file, passphrase);
                        m_storageMgr.ImportPackage(package);
                        break;
                }
                // With 2 files the reported percents are 0 and then 50.
                var progress = ((double)index / (double)totalItems) * 100.0;
                ReportProgress((int)progress);
                ++index;
            }
        }
    }
}
