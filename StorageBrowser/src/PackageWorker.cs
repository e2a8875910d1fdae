/*
 * Background worker that adds stored items to a file named StorageBrowser.package in a chosen
 * directory, optionally protected by a password. The argument is a tuple of directory, item IDs
 * and password. If the file already exists it is loaded and the new items are appended; otherwise
 * a new package named after the current identity is started. The whole package is written back to
 * the same path after the loop.
 */
namespace StorageBrowser
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.IO;
    using System.Linq;
    using Valvabex.StorageManager.Contracts;
    using Valvabex.StorageManager;
    using Valvabex.Generics;
    using Valvabex.Security;
    using Valvabex.Utilities.StorageBrowser.Properties;

    public class PackageWorker : BackgroundWorker
    {
        public const string PackageFileName = "StorageBrowser.package";

        private readonly Client m_storageMgr;

        public PackageWorker(Client storageMgr)
        {
            m_storageMgr = storageMgr;

            WorkerSupportsCancellation = true;
            WorkerReportsProgress = true;

            DoWork += PackageWorker_DoWork;
        }

        private void PackageWorker_DoWork(object sender, DoWorkEventArgs e)
        {
            var argument = (Tuple<string, IEnumerable<IStoredID>, string>)e.Argument;
            
            var directory = argument.Item1;
            var items = argument.Item2;
            var password = argument.Item3;
            
            var totalItems = items.Count();
            var i = 0;

            var packageName = $"Storage Browser package created by {new Identity().FullName}";
            var package = new Package { Name = packageName };

            var path = Path.Combine(directory, PackageFileName);
                
            // An empty password is treated as none, matching how the file is written below.
            if (File.Exists(path))
            {
                package = Serialization.FromFile<Package>(path, string.IsNullOrEmpty(password) ? null : password);
            }

            foreach (var item in items)
            {
                // Cancelling returns before the final write, so the file on disk is neither
                // created nor changed.
                if (CancellationPending) return;
                m_storageMgr.Retrieve(item.ID, out var storedItem);

                package.Add(storedItem);

                // Progress is computed before the counter is incremented, so with 4 items the
                // reports are 0, 25, 50 and 75.
                var progress = ((double)i / totalItems) * 100.0;

                ReportProgress((int)progress);

                ++i;
            }

            if (password == string.Empty)
            {
                password = null;
            }

            Serialization.ToFile(path, package, password);
        }
    }
}
