using System;
using System.IO;
using log4net;
using Valvabex.Generics;
using Valvabex.Generics.ApplicationSettings;
using Valvabex.Generics.Extensions;
using Valvabex.Instruments;
using Valvabex.ProtocolManager;
using Valvabex.Products;
using Valvabex.StorageManager;

namespace Valvabex.ClientCore
{
    /// <summary>
    /// Common helpers for products
    /// </summary>
    public static class ProductExtensions
    {
        // Change to user defined value
        private const string AnySerialNumber = "*";

        /// <summary>
        /// Resets the product\instrument identifying serial number
        /// </summary>
        /// <param name="product">Product</param>
        /// <remarks>
        /// Currently this is only supported by the electronics group.
        /// There still in the process of developing the filters.
        /// When completed this API set should be depricated
        /// </remarks>
        public static void ResetSerialNumber(this Product product)
        {
            // By default this is configured launch operational qualification
            product.Properties.AddOrReplace(new Parameter
            {
                Name = "SerialNumber",
                Value = AnySerialNumber
            });
        }

        /// <summary>
        /// Checks for reset
        /// </summary>
        /// <param name="product">Product</param>
        /// <returns>True if yes otherwise false</returns>
        /// <remarks>
        /// Currently this is only supported by the electronics group.
        /// There still in the process of developing the filters.
        /// When completed this API set should be depricated
        /// </remarks>
        public static bool IsSerialNumberReset(this Product product)
        {
            // The "*" marker works only while GetSerialNumber reads the same parameter name that
            // ResetSerialNumber writes.
            return product.GetSerialNumber() == AnySerialNumber;
        }

        /// <summary>
        /// Returns the products firmware ID
        /// </summary>
        /// <param name="product">Product</param>
        /// <returns>Firmware ID</returns>
        public static string GetFirmwareID(this Product product)
        {
            return product.RuntimeProperties.TryGetStringValue("FWID");
        }

        /// <summary>
        /// Returns the products firmware revision
        /// </summary>
        /// <param name="product">Product</param>
        /// <returns>Firmware revision</returns>
        public static string GetFirmwareRevision(this Product product)
        {
            return product.RuntimeProperties.TryGetStringValue("FWRev");
        }

        /// <summary>
        /// Returns the products FPGA ID
        /// </summary>
        /// <param name="product">Product</param>
        /// <returns>Firmware ID</returns>
        public static string GetFPGAID(this Product product)
        {
            return product.RuntimeProperties.TryGetStringValue("FPGAID");
        }

        /// <summary>
        /// Returns the products FPGA revision
        /// </summary>
        /// <param name="product">Product</param>
        /// <returns>Firmware revision</returns>
        public static string GetFPGARevision(this Product product)
        {
            return product.RuntimeProperties.TryGetStringValue("FPGARev");
        }

        /// <summary>
        /// Returns the product serial number
        /// </summary>
        /// <param name="product">Product</param>
        /// <returns>Serial number</returns>
        public static string GetSerialNumber(this Product product)
        {
            return product.RuntimeProperties.TryGetStringValue("SerialNumber");
        }

        /// <summary>
        /// Returns the product name
        /// </summary>
        /// <param name="product">Product</param>
        /// <returns>Product name</returns>
        /// <remarks>
        /// This does not return Product.Name, 
        /// returns the name from the hardware
        /// </remarks>
        public static string GetName(this Product product)
        {
            return product.RuntimeProperties.TryGetStringValue("InstrumentName");
        }

        /// <summary>
        /// Returns the service due date when present
        /// </summary>
        /// <param name="product">Product</param>
        /// <returns>Service date</returns>
        public static DateTime? GetServiceDueDate(this Product product)
        {
            // A missing "ServiceDue" gives null; a present value is converted by AsValueTypeOf,
            // which decides what happens to a bad date.
            if (!product.RuntimeProperties.TryGetValue("ServiceDue", out var parameter))
            {
                return null;
            }
            return parameter.AsValueTypeOf<DateTime>();
        }
        /// <summary>
        /// Returns the port name
        /// </summary>
        /// <param name="product">Product</param>
        /// <returns>Port</returns>
        public static string GetPortName(this Product product)
        {
            return product.RuntimeProperties.TryGetStringValue("PortName");
        }

        /// <summary>
        /// Returns a detach clone from the orginal source
        /// </summary>
        /// <param name="product">Product</param>
        /// <returns>Cloned object</returns>
        public static Product DeepCopy(this Product product)
        {
            // Product
            var xml = Serialization.ToXML(product);
            var copied = Serialization.FromXML<Product>(xml);
            // A fresh ID keeps the copy distinct from the source product wherever products are
            // keyed by ID.
            copied.ID = Guid.NewGuid();
            return copied;
        }

        /// <summary>
        /// Gets the system backup_nvs and verifies that there was no failures durring boot and
        /// the backup_nvs is good. Saves the backup_nvs to a file.
        /// </summary>
        /// <param name="product">Valvabex product</param>
        /// <param name="logger">Logger to use when logging note is optional</param>
        /// <param name="autoExportPath">Path to export. If not valued, will use application settings</param>
        /// <returns>True if no issue is detected otherwise false</returns>
        public static bool CheckAndBackupPayloadToFile(this IProduct product, ILog logger, string autoExportPath = null)
        {
            // A null product counts as "no issue", so callers go on without a backup.
            if (product == null)
            {
                return true;
            }

            // Only a corrupt-payload flag set to true returns false; a missing flag is treated as
            // healthy.
            if (!product.RuntimeProperties.TryGetValue("PayloadCorrupt", out var payload)
                || !payload.AsBoolean)
            {
                //Make a local copy of the NVS file    
                try
                {
                    var backup = PayloadRecovery.RetrieveBackupFromStorage(product);
                    // The indexer lookups need SerialNumber and PartNumber present; if not, the
                    // catch below logs the failure and the method still returns true.
                    var sanitizedSN = product.RuntimeProperties["SerialNumber"].AsString;
                    var sanitizedPN = product.RuntimeProperties["PartNumber"].AsString;
                    // Both values become a directory and file name, so every character invalid in
                    // a file name is replaced with an underscore.
                    foreach (var invalidFileNameChar in Path.GetInvalidFileNameChars())
                    {
                        sanitizedSN = sanitizedSN.Replace(invalidFileNameChar, '_');
                        sanitizedPN = sanitizedPN.Replace(invalidFileNameChar, '_');
                    }

                    // Settings are read only when no path is given; an empty string is used as
                    // passed.
                    if (autoExportPath == null)
                    {
                        var exportHelper = new SettingsHelper();
                        exportHelper.Initialize(new StorageHelper(), "NVSBackup");

                        autoExportPath = exportHelper.ExportSettings.AutoExportPath;
                    }

                    // If no payload was present just simple warning
                    if (backup == null)
                    {
                        logger?.Warn("NVS payload backup is empty");
                    }
                    else
                    {
                        // DateTime.Now is formatted with the current culture, which can add
                        // characters such as '/' and ':' that ToSafeFilename has to clean.
                        var filename = string.Format("SN{0}_PN{1}_{2}.nvs", sanitizedSN, sanitizedPN, DateTime.Now);
                        // Backups are grouped in one folder per serial number under the export
                        // path.
                        var filepath = Path.Combine(autoExportPath, sanitizedSN, filename.ToSafeFilename());
                        logger?.InfoFormat("Saving NVS file to '{0}'", filepath);
                        backup.ExportToFile(filepath, logger);
                    }
                }
                catch (Exception ex)
                {
                    // Backup failures never block the caller; they are only logged, and nothing is
                    // logged at all when logger is null.
                    logger?.Error("Unable to backup NVS payload.", ex);
                }
                return true;
            }

            // Other errors need to be corrected before continuing,
            return false;
        }
    }
}
