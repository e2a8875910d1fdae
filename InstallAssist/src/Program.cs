/*
 * Runs installation support tasks selected by command-line switches: account setup, uninstalling
 * matching products, restarting or waiting on services, rewriting a stored product property,
 * appending to an installation log, and detecting an installed Common Platform. Main checks each
 * switch in a fixed order and runs the matching private method inside its own try/catch. A failure
 * is logged through the shared static logger and recorded as a bit in an ErrorCodes value. Later
 * steps still run after a failure, and the combined bits become the process exit code.
 */
using Valvabex.Generics;
using Valvabex.Products;
using Valvabex.Security.Accounts;
using Valvabex.StorageManager;
using Valvabex.StorageManager.Contracts;
using System;
using System.IO;
using System.Management;
using System.ServiceProcess;
using System.Threading;
using System.Threading.Tasks;
using log4net;

namespace Valvabex.Tools.InstallAssist
{
    /// <summary>
    /// Performs specific, common software operations that can be used during application installation processes (including the activation of  functions through the use of command line arguments)
    /// such as uninstall and accounts initialization.
    /// </summary>
    internal static class Program
    {
        #region Fields/Constants

        private static string PARAM_ACCOUNTS = "-accounts";
        private static string PARAM_LOG = "-log";
        private static string PARAM_RESTART = "-restart";
        private static string PARAM_UNINSTALL = "-uninstall";
        private static string PARAM_WAIT = "-wait";
        private static string PARAM_BINS = "-bins";
        private static string PARAM_VOLUME = "-volume";
        private static string PARAM_COMMON_PLATFORM = "-platform";
        private static ILog log = Log.Initialize();

        #endregion

        #region Enumerator

        /// <summary>
        /// Each member is a distinct bit, so several failures combine into one exit code; for
        /// example a failed uninstall (0x2) plus a failed log entry (0x10) returns 18.
        /// </summary>
        [Flags]
        private enum ErrorCodes
        {
            None = 0x0,
            StorageManagerStillPending = 0x1,
            UninstallError = 0x2,
            RestartProtocolManagerError = 0x4,
            AccountsInitializationError = 0x08,
            InstallationLogEntryError = 0x10,
            UpdatePathBinsError = 0x20,
            CommonPlatformIstalledError = 0x40
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// Gets the current status of a service.
        /// </summary>
        /// <param name="name">The name of the service.</param>
        /// <returns>The System.ServiceProcess.ServiceControllerStatus of the service.</returns>
        private static ServiceControllerStatus GetServiceStatus(string name)
        {
            ServiceControllerStatus status = ServiceControllerStatus.Stopped;

            // Any failure to read the status, such as a service that is not installed, is logged
            // and reported as Stopped, which callers treat as a settled state.
            try
            {
                ServiceController controller = new ServiceController(name);
                status = controller?.Status ?? ServiceControllerStatus.Stopped;
            }
            catch (Exception ex)
            {
                log.Warn($"Unable to find status of service '{name}'", ex);
            }

            return status;
        }

        private static void InitializeAccounts()
        {
            Task task = AccountManager.CreateDefaultConfiguration(false);
            // Wait returns false when the minute passes without completion; the task is not
            // cancelled and the caller only sees the timeout exception.
            if (!task.Wait(TimeSpan.FromMinutes(1)))
            {
                throw new System.TimeoutException("Account configuration did not complete within 1 minute");
            }

            if (task.Exception != null)
            {
                throw task.Exception;
            }
        }

        /// <summary>
        /// Settled states return true and every pending state returns false, so a service in
        /// transition keeps the caller polling.
        /// </summary>
        private static bool IsReadyToStop(this ServiceControllerStatus status)
        {
            return status == ServiceControllerStatus.Running ||
                   status == ServiceControllerStatus.Stopped ||
                   status == ServiceControllerStatus.Paused;
        }

        private static void RestartProtocolManager()
        {
            ServiceController controller = new ServiceController("Valvabex Protocol Manager");

            // Lets a service that is mid-transition reach its target state first, so Stop is only
            // issued from a settled state; WaitForStatus throws if 30 seconds pass.
            switch (controller.Status)
            {
                case ServiceControllerStatus.StartPending:
                case ServiceControllerStatus.ContinuePending:
                    controller.WaitForStatus(ServiceControllerStatus.Running, TimeSpan.FromSeconds(30));
                    break;
                case ServiceControllerStatus.PausePending:
                    controller.WaitForStatus(ServiceControllerStatus.Paused, TimeSpan.FromSeconds(30));
                    break;
            }

            // A service that is already stopped is not stopped again, and one in StopPending falls
            // through to the wait below, so every path ends with a start.
            if (controller.Status == ServiceControllerStatus.Running || controller.Status == ServiceControllerStatus.Paused)
            {
                controller.Stop();
            }

            // If the service does not reach Stopped within 30 seconds this throws before Start,
            // and Main records RestartProtocolManagerError.
            controller.WaitForStatus(ServiceControllerStatus.Stopped, TimeSpan.FromSeconds(30));
            controller.Start();
        }

        private static void Uninstall(string software_name)
        {
            string footprint = "Name LIKE '%Common Platform%'";

            if (!string.IsNullOrWhiteSpace(software_name))
            {
                // Backslashes and single quotes are escaped so the name stays inside the quoted
                // WQL literal; for example Lab's Suite becomes Lab\'s Suite.
                string escapedName = software_name.Replace("\\", "\\\\").Replace("'", "\\'");
                footprint += $" OR Name LIKE '%{escapedName}%'";
            }

            // The vendor filter applies to both name patterns, so only Valvabex products can match.
            string query = $"SELECT * FROM Win32_Product WHERE Vendor LIKE '%Valvabex%' AND ({footprint})";

            Console.WriteLine("Executing Query:\n{0}\n", query);

            ManagementObjectCollection products = null;
            ManagementObjectSearcher searcher = new ManagementObjectSearcher(query);
            products = searcher.Get();

            // Exceptions from the query itself are not caught here and reach Main as
            // UninstallError.
            Console.WriteLine("Found {0} Matches", products.Count);

            foreach (ManagementObject product in products)
            {
                Console.WriteLine("Uninstalling '{0}'...", product.Properties["Name"]);

                try
                {
                    // Win32_Product.Uninstall reports its outcome as a numeric return value, where
                    // 0 means success; a nonzero value or an exception is only logged, so the loop
                    // continues with the remaining products.
                    object result = product.InvokeMethod("Uninstall", null);
                    if (Convert.ToUInt32(result) != 0)
                    {
                        log.Warn($"'Uninstall' function returned status {result} for '{product.Properties["Name"].Value}'");
                    }
                }
                catch (Exception ex)
                {
                    log.Warn("Exception while executing 'Uninstall' function", ex);
                }
            }
        }

        /// <summary>
        /// Updates the DefaultPathBins runtime property of all stored Product instances that define it.
        /// </summary>
        /// <param name="volume">The storage volume.</param>
        /// <param name="path">The path to the instrument proxies assembly</param>
        private static void UpdatePathBins([NotNull] string volume, [NotNull] string path)
        {
            Validations.NotNullNorWhiteSpace(volume, "Invalid storage volume");
            Validations.NotNullNorWhiteSpace(path, "Invalid instrument proxy assembly path");

            Client client = new Client(volume);
            client.Connect();

            // Enumerates the IDs of items stored under the full Product type name, then loads them
            // all in one batch.
            EnumerationCriteria criteria = new EnumerationCriteria(typeof(Product).FullName);
            client.Enumerate(criteria, out StoredIDList IDs);
            client.RetrieveBatch(IDs, out StoredItemList items);

            foreach (var kv in items)
            {
                StoredItem item = (StoredItem)kv.Value;
                // Items that cannot be read as a Product are skipped and left unchanged.
                Product product = item.As<Product>();

                if (product == null)
                {
                    continue;
                }

                // Only products that already define DefaultPathBins are rewritten; the old value
                // is ignored, and AddOrReplace with the same name overwrites it.
                if (product.RuntimeProperties.TryGetValue("DefaultPathBins", out IParameter param))
                {
                    product.RuntimeProperties.AddOrReplace(new Parameter()
                    {
                        Name = "DefaultPathBins",
                        Value = path
                    });

                    // Copies the modified product back into the stored item, because StoreBatch
                    // writes the items and not the Product objects.
                    item.UpdateData(product);
                }
            }

            // The whole batch is stored back, including items that were not changed.
            client.StoreBatch(items);
            client.Disconnect();
        }

        /// <summary>
        /// Blocks the current thread and continuously polls the status of the Storage Manager service until the service is ready to stop.
        /// </summary>
        /// <exception cref="TimeoutException">Storage Manager service is still in a pending state after 1 minute.</exception>
        private static void WaitForStorageManager()
        {
            // This holds the deadline, not the start time.
            DateTime started = DateTime.Now + TimeSpan.FromMinutes(1);
            while (!GetServiceStatus("Valvabex Storage Manager").IsReadyToStop())
            {
                // Sleeps before checking the deadline, so a timeout is raised roughly 300 ms or
                // less after the minute ends. A missing service reads as Stopped and ends the loop
                // at once.
                Thread.Sleep(300);
                if (DateTime.Now >= started)
                {
                    throw new System.TimeoutException("Valvabex Storage Manager service is still in a pending state after 1 minute");
                }
            }
        }

        /// <summary>
        /// Writes text to the software installations log.
        /// </summary>
        /// <param name="text">The entry text.</param>
        private static void WriteToLog(string text)
        {
            Validations.NotNullNorWhiteSpace(text, "Invalid log entry text");
            string folder = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData);
            string path = Path.Combine(folder, @"Valvabex\Tools\Logs", $"Valvabex Software Installations.log");
            // Each entry is one line made of the local time, a dash and the text, for example
            // "<time> - Setup finished", ended with a bare "\n".
            string entry = $"{DateTime.Now} - {text}\n";

            // AppendAllText creates the file but not the folder; if Valvabex\Tools\Logs is missing
            // this throws and Main sets InstallationLogEntryError.
            File.AppendAllText(path, entry);
        }

        /// <summary>
        /// Checks if Valvabex Common Platform is installed using Registry.
        /// </summary>
        private static void CheckIfCommonPlatformIsInstalled()
        {
            // Only the 32-bit view of the uninstall registry is searched; if that key does not
            // exist, the method returns and the platform counts as not installed.
            Microsoft.Win32.RegistryKey key = Microsoft.Win32.Registry.LocalMachine.OpenSubKey("SOFTWARE\\Wow6432Node\\Microsoft\\Windows\\CurrentVersion\\Uninstall");
            if (key == null)
            {
                return;
            }

            foreach (string keyName in key.GetSubKeyNames())
            {
                Microsoft.Win32.RegistryKey subKey = key.OpenSubKey(keyName);
                string displayName = subKey.GetValue("DisplayName") as string;
                // The comparison is a case-insensitive substring match on DisplayName, so any
                // display name containing that phrase counts.
                if (!string.IsNullOrEmpty(displayName) && displayName.ToLower().Contains("valvabex common platform"))
                {
                    // Finding a match is signalled by throwing, which Main turns into
                    // CommonPlatformIstalledError.
                    throw new Exception("Valvabex Common Platform is installed.");
                }
            }
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// Processes the specified input.
        /// </summary>
        /// <param name="input">The input.</param>
        [STAThread]
        public static int Main(string[] input)
        {
            ErrorCodes errors = ErrorCodes.None;
            // With no recognised switches, no step runs and the exit code is 0.
            Args args = new Args(input);

            if (args.IsSet(PARAM_ACCOUNTS))
            {
                try
                {
                    InitializeAccounts();
                }
                catch (Exception ex)
                {
                    log.Error($"Error while initializing Valvabex user groups", ex);

                    errors |= ErrorCodes.AccountsInitializationError;
                }
            }

            if (args.IsSet(PARAM_UNINSTALL))
            {
                // A bare -uninstall passes null, so Uninstall matches only Common Platform
                // products.
                string productName = args.IsSetWithValue(PARAM_UNINSTALL) ? args[PARAM_UNINSTALL] : null;

                try
                {
                    Uninstall(productName);
                }
                catch (Exception ex)
                {
                    log.Error($"Error while uninstalling Common Platform and '{productName ?? ""}'", ex);

                    errors |= ErrorCodes.UninstallError;
                }
            }

            if (args.IsSet(PARAM_RESTART))
            {
                try
                {
                    RestartProtocolManager();
                }
                catch (Exception ex)
                {
                    log.Error($"Error while restarting Protocol Manager service", ex);

                    errors |= ErrorCodes.RestartProtocolManagerError;
                }
            }

            if (args.IsSet(PARAM_WAIT))
            {
                try
                {
                    WaitForStorageManager();
                }
                catch (Exception ex)
                {
                    log.Error($"Error while waiting for Storage Manager service to leave a pending state", ex);

                    errors |= ErrorCodes.StorageManagerStillPending;
                }
            }

            // Both switches need values; if either is missing, the step is skipped silently and
            // sets no error bit.
            if (args.IsSetWithValue(PARAM_BINS) && args.IsSetWithValue(PARAM_VOLUME))
            {
                string path = args[PARAM_BINS];
                string volume = args[PARAM_VOLUME];

                try
                {
                    UpdatePathBins(volume, path);
                }
                catch (Exception ex)
                {
                    log.Error($"Error while updating instrument proxy assembly path for volume '{volume}' to ''{path}'", ex);

                    errors |= ErrorCodes.UpdatePathBinsError;
                }
            }

            // A -log switch without text is ignored and sets no error bit.
            if (args.IsSetWithValue(PARAM_LOG))
            {
                try
                {
                    WriteToLog(args[PARAM_LOG]);
                }
                catch (Exception ex)
                {
                    log.Error($"Error while writing to installation log", ex);

                    errors |= ErrorCodes.InstallationLogEntryError;
                }
            }

            if (args.IsSet(PARAM_COMMON_PLATFORM))
            {
                try
                {
                    CheckIfCommonPlatformIsInstalled();
                }
                catch (Exception ex)
                {
                    log.Error($"Common Platform is installed and needs to be uninstalled. Aborting installation", ex);

                    errors |= ErrorCodes.CommonPlatformIstalledError;
                }
            }

            // The exit code is the OR of all failure bits, and it is 0 only when every requested
            // step succeeded.
            return (int)errors;
        }

        #endregion
    }
}
