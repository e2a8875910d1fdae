namespace Valvabex.Client
{
    using Valvabex.ClientCore;
    using Valvabex.Products;
    using Valvabex.Protocols;
    using Valvabex.Protocols.Sequencer;
    using Valvabex.StorageManager.Contracts;
    using Valvabex.Results;
    using System;
    using System.Collections.Generic;
    using System.Linq;

    /// <summary>
    /// Represents a client to a repository (storage subsystem)
    /// </summary>
    public class Repository
    {
        /// <summary>
        /// Gets a list of repository volumes accessible to this client
        /// </summary>
        /// <returns></returns>
        public static List<string> GetVolumes()
        {
            // This client is never connected before GetInfo, unlike the volume clients elsewhere.
            var client = new StorageManager.Client();
            try
            {
                client.GetInfo(out StorageInfo info);
                // Copied to a new list so callers do not hold the info object's collection.
                return info.Volumes.ToList();
            }
            finally
            {
                client.Disconnect();
            }
        }

        private readonly StorageHelper m_storage;
        private readonly String m_volumeName;

        /// <summary>
        /// Creates a new instance of this object
        /// </summary>
        /// <param name="volumeName">The repository volume name to connect to</param>
        public Repository(string volumeName)
        {
            m_volumeName = volumeName;
            m_storage = new StorageHelper(volumeName);
        }

        /// <summary>
        /// Gets a list of instruments available in this repository (both physical and simulated)
        /// </summary>
        /// <returns>A list of available instruments</returns>
        public IEnumerable<Instrument> GetInstruments()
        {
            // Analytical, consumable and thermocycler products are excluded; everything else
            // counts as an instrument.
            return m_storage.RetrieveObjects<Product>()
                .Where(p => !p.Attributes.HasFlag(ProductAttributes.Analytical) && !p.Attributes.HasFlag(ProductAttributes.Consumable) && !p.Attributes.HasFlag(ProductAttributes.Thermocycler))
                .ToList()
                .ConvertAll(p => new Instrument() { Product = p, VolumeName = m_volumeName });
        }

        /// <summary>
        /// Gets a list of protocols available in this repository.
        /// </summary>
        /// <returns>A list of available protocols</returns>
        public IEnumerable<InstrumentProtocol> GetProtocols()
        {
            var protocols = m_storage.RetrieveObjects<Protocol>();
            var upgradedProtocols = m_storage.RetrieveObjects<StyledProtocol>();
            // Upgraded protocols are appended after the plain ones, so a list may hold both forms.
            protocols.AddRange(upgradedProtocols);

            return protocols.ConvertAll(p => new InstrumentProtocol() { Protocol = p });
        }

        /// <summary>
        /// Gets a list of result exporters available in this repository.
        /// </summary>
        /// <returns>A list of available exporters.</returns>
        public IEnumerable<Exporter> GetExporters()
        {
            // Each call reads the volume again and returns new wrapper objects.
            return m_storage.RetrieveObjects<ExporterMetadata>()
                .ConvertAll(p => new Exporter() { Metadata = p });
        }
    }
}
