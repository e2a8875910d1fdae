using log4net;
using Valvabex.Generics;
using Valvabex.Generics.Business.Inventory;
using Valvabex.Generics.Services;
using Valvabex.ProtocolManager.Contracts;
using Valvabex.ProtocolManager.Impl.Extensions;
using Valvabex.Metadata;
using Valvabex.Products;
using Valvabex.Protocols;
using Valvabex.StorageManager;
using Valvabex.StorageManager.Contracts;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Protocol = Valvabex.Protocols.Protocol;
using Product = Valvabex.Products.Product;

namespace Valvabex.ProtocolManager.Impl.Discovery
{
    using Client = Valvabex.StorageManager.Client;

    public static class ManagedProducts
    {
        static ILog Logger = Log.Initialize();
        /// <summary>
        /// Cached after the first successful lookup and never refreshed. A failed lookup leaves it
        /// null, so storage is tried again next time.
        /// </summary>
        static Protocols.Protocol m_ProtocolIdentifyInstrument = null;
        static Protocols.Protocol IdentifyInstrumentProtocol
        {
            get
            {
                if (m_ProtocolIdentifyInstrument != null) return m_ProtocolIdentifyInstrument;
                var clientSys = ClientFactory<Client>.Create();
                try
                {
                    StoredItem si;
                    // The protocol is looked up by a GUID derived from its type and name, so every
                    // host resolves the same stored record.
                    clientSys.Retrieve(GuidFactory.FromString(typeof(IProtocol), "IdentifyInstrument"), out si);
                    m_ProtocolIdentifyInstrument = si.As<Protocol>();
                    return m_ProtocolIdentifyInstrument;
                }
                finally { clientSys.Disconnect(); }
            }
        }
        static Products.ProductList m_HostProductTemplates = null;

        /// <summary>
        /// Use this method with the Refresh parameter to override the local cache
        /// of registered product templates with the product payloads found in the local
        /// host's data stores
        /// </summary>
        /// <param name="Refresh">An optional overide flag to query the host's data stores again</param>
        /// <returns>The given product list</returns>
        static ProductList GetHostProductTemplates(Boolean Refresh = false)
        {
            // Without Refresh, the first list built is reused for the life of the process.
            if (!Refresh && m_HostProductTemplates != null) return m_HostProductTemplates;
            // The cache is replaced before the stores are read. If a volume throws, callers later
            // get a partly filled list.
            m_HostProductTemplates = new ProductList();
            //Gather all the volumes on this host
            var hostClient = ClientFactory<Client>.Create();
            string[] volumes;
            try { volumes = ManagedHost.GetVolumeNames(hostClient, true); }
            finally { hostClient.Disconnect(); }
            //create a client for each volume
            var clients = ClientFactory<Client>.CreateMultiple(volumes);

            foreach (var client in clients)
            {
                try
                {
                    StoredIDList storedProductIDs;
                    var ec = new EnumerationCriteria() { TypeIDs = new IdentifiableList { StoredItem.GetTypeID(typeof(Product)) } };
                    client.Enumerate(ec, out storedProductIDs);

                    if (storedProductIDs.Count > 0)
                    {
                        StoredItemList storedProducts;
                        client.RetrieveBatch(storedProductIDs, out storedProducts);

                        foreach (var stored in storedProducts)
                        {
                            var product = stored.Value.As<Product>();
                            // Keeps only products that are managed and not shared. For example,
                            // managed and not shared is kept, while managed and shared is dropped.
                            if (product != null && !(product.Attributes.HasFlag(ProductAttributes.IsShared) ||
                                !product.Attributes.HasFlag(ProductAttributes.IsManaged)))
                                m_HostProductTemplates.Add(product);
                        }
                    }
                }
                finally
                {
                    client.Disconnect();
                }
            }
            return m_HostProductTemplates;
        }

        static IProduct TryGetTemplate(ProductRuntimeProperties DeviceProperties)
        {
            IProduct template;
            //look for a template for this instrument
            var partNum = DeviceProperties["PartNumber"].AsString;

            Logger.DebugFormat("Part number reported as '{0}', looking for its registered template", partNum);

            //get a reference to the RegisteredProducts registry
            //since it was just queried, it is currently cached by the PartNumberRegistry
            var regProducts = PartNumberRegistry.TryGetRegistered(partNum);

            if (regProducts == null)
            {
                Logger.ErrorFormat("Part number '{0}' missing or not registered", partNum);
                DeviceProperties.AddErrorMessage("There was a problem recognizing your instrument - part number missing or not registered.");
                return null;
            }

            Logger.DebugFormat("Using template '{0}'", regProducts.AsString);
            //refresh the list of product payloads on this host
            GetHostProductTemplates(true).TryFindByName(regProducts.AsString, out template);

            return template;
        }

        /// <summary>
        /// Called when a known device is added, this function will attempt to access
        /// runtime product information from the registered device.
        /// </summary>
        /// <param name="Instance">Port information to support the attached device</param>
        /// <param name="DeviceProperties">The runtime properties reported by the attached device</param>
        /// <param name="HostProduct">A reference to the host's product payload</param>
        /// <returns>True on success, false otherwise</returns>
        public static Boolean TryQuery(Device Instance, out ProductRuntimeProperties DeviceProperties, out IProduct HostProduct)
        {
            DeviceProperties = null;
            HostProduct = null;

            try
            {
                Logger.Debug("Querying for managed product");

                // The port name is seeded before the identify protocol runs, since the protocol
                // uses these properties to reach the instrument and fills in the rest, such as
                // PartNumber and SerialNumber.
                DeviceProperties = new ProductRuntimeProperties();
                DeviceProperties.AddAsParameter("PortName", Instance.Name);
                // The identify protocol runs synchronously against the platform product for this
                // port, with 3 as its final argument.
                IdentifyInstrumentProtocol.ExecuteSync(ProductFactory.GetPlatformProduct(Instance.Name), DeviceProperties, 3);

                var template = TryGetTemplate(DeviceProperties);

                if (template == null)
                {
                    Logger.WarnFormat("Template not found, ignoring device '{0}'", Instance.Name);
                    return false;
                }

                // The template is cloned with the instrument's runtime properties and relocated to
                // this port, so the stored template itself is not changed.
                HostProduct = template.Clone(DeviceProperties);
                HostProduct.Relocate(DeviceProperties);

                IProduct payload = null;
                // The payload read from the instrument is unpacked. If that works, it is backed up
                // to storage; if not, the product is flagged as corrupt and the stored backup is
                // used instead.
                try
                {
                    payload = HostProduct.RuntimeProperties["Payload"].AsString.Unpack<Product>();

                    HostProduct.RuntimeProperties.AddOrReplace(new Parameter { Name = "PayloadCorrupt", DisplayName = "PayloadCorrupt", Value = false });

                    PayloadRecovery.BackupPayload(HostProduct);
                }
                catch (Exception e)
                {
                    Logger.Error("Instrument payload is corrupt.", e);
                    HostProduct.RuntimeProperties.AddOrReplace(new Parameter { Name = "PayloadCorrupt", DisplayName = "PayloadCorrupt", Value = true });
                    var nvsBackup = PayloadRecovery.RetrieveBackupFromStorage(HostProduct);

                    if (nvsBackup != null)
                    {
                        payload = nvsBackup.UnpackProduct();
                        Logger.Info("Successfully restored NVS payload backup");
                    }
                }

                // With neither a readable payload nor a backup, the product keeps only its
                // template properties, and the call still returns true.
                if (payload != null)
                {
                    HostProduct.Properties.Merge(payload.Properties, null, true, false, false);
                    HostProduct.Signatures.Copy(payload.Signatures);
                    // The serial number comes from what the instrument reported live, and it
                    // replaces any value merged from the payload.
                    HostProduct.Properties.AddOrReplace(DeviceProperties["SerialNumber"]);
                }

                return true;
            }
            catch (Exception e)
            {
                // Any failure, such as the identify protocol throwing, makes this return false.
                // The caller then resets USB discovery.
                Logger.Debug(e.Message);
                return false;
            }
        }

        /// <summary>
        /// Called to remove a known product from all known managed hosts
        /// </summary>
        /// <param name="ToRemove">The product to remove</param>
        /// <returns>True on success, false otherwise</returns>
        public static Boolean TryRemove(IProduct ToRemove)
        {
            try
            {
                Logger.Debug("Removing managed product");
                var product = ClientFactory<Client>.Create(ToRemove.ClassName);
                if (product == null)
                    return false;
                product.Remove(ToRemove.ID);
                return true;
            }
            catch (Exception e)
            {
                Logger.Debug(e.Message);
                return false;
            }
        }

        /// <summary>
        /// Attempts to match a product definition with a device definition. A successful
        /// match is when a product's port name matches that of the given device.
        /// </summary>
        /// <param name="HostProducts">This product list</param>
        /// <param name="ToMatch">The device to match</param>
        /// <param name="Matched">A reference to the matched product</param>
        /// <returns>True on successful match, false otherwise</returns>
        public static Boolean TryMatch(this IProductList HostProducts, Device ToMatch, out IProduct Matched)
        {
            Matched = null;
            Validations.NotNull(ToMatch, typeof(Device).Name);

            foreach (var product in HostProducts)
            {
                // The first product whose runtime PortName equals the device name wins. Later
                // duplicates on the same port are never returned.
                if (product.RuntimeProperties["PortName"].AsString == ToMatch.Name)
                {
                    Matched = product;
                    return true;
                }
            }
            return false;
        }
    }
}
