/*
 * Extension methods save a product's NVS payload as a stored item on the volume named by the
 * product's ClassName, and read it back. Both sides compute the item's ID with the same call, from
 * the NVSBackup type and the product's ID. Each call opens its own Client. Any failure is logged
 * and swallowed: backup reports nothing to the caller, and retrieval returns null.
 */
using Valvabex.Instruments;
using Valvabex.Generics;
using Valvabex.Products;
using Valvabex.StorageManager.Contracts;
using log4net;
using System;

namespace Valvabex.StorageManager
{
    public static class PayloadRecovery
    {
        private static ILog Logger = Valvabex.Generics.Log.Initialize();
        /// <summary>
        /// Will back-up the complete payload of the specified product to the 
        /// storage manager.
        /// </summary>
        /// <param name="product">Product/Instrument to be backed up</param>
        public static void BackupPayload(this IProduct product)
        {
            try
            {
                ParameterList paramList = new ParameterList();
                // The stored tags copy only these five runtime properties, plus the read-only,
                // persistent InstrumentName parameter added next.
                paramList.Merge(product.RuntimeProperties.Subset("Payload", "PayloadCRC", "PayloadPages", "SerialNumber", "PartNumber"));
                paramList.AddOrReplace(new Parameter()
                {
                    Attributes = ParameterAttributes.ReadOnly | ParameterAttributes.Persistent,
                    Name = "InstrumentName",
                    Value = product.Name
                });
                var nvsBackup = new NVSBackup(product.RuntimeProperties["Payload"].AsString);
                // The product name and serial number are joined by an underscore; for example,
                // product Pump with serial 42 gives Pump_42.
                string name = string.Format("{0}_{1}", product.Name, product.RuntimeProperties["SerialNumber"].AsString);
                Valvabex.StorageManager.Client c = new Valvabex.StorageManager.Client(product.ClassName);
                c.Connect();
                c.Store(new StoredItem(nvsBackup, product.ID)
                {
                    ID = product.GetNVSBackupGuid(),
                    Name = name,
                    Tags = paramList,
                    Owner = null
                });
                c.Disconnect();
            }
            catch (Exception ex)
            {
                Logger.Error("Error while backing-up NVS payload to storage", ex);
            }
        }
        private static Guid GetNVSBackupGuid(this IProduct product)
        {
            return GuidFactory.FromString(typeof(NVSBackup), product.ID.ToString());
        }
        public static NVSBackup RetrieveBackupFromStorage(this IProduct product)
        {
            try
            {
                Valvabex.StorageManager.Client c = new Valvabex.StorageManager.Client(product.ClassName);
                c.Connect();
                StoredItem backup = null;
                c.Retrieve(product.GetNVSBackupGuid(), out backup);
                c.Disconnect();
                // A null result also ends in a null return, the same as a failure.
                if (backup != null)
                {
                    return backup.As<NVSBackup>();
                }
            }
            catch (Exception ex)
            {
                if (Logger != null)
                {
                    // Logged as a warning with the message only.
                    Logger.Warn(string.Format("Unable to retrieve NVS backup: {0}", ex.Message));
                }
            }
            return null;
        }
    }
}
