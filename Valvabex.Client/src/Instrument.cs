namespace Valvabex.Client
{
    using log4net;
    using Valvabex.ClientCore;
    using Valvabex.Generics;
    using Valvabex.Generics.Business;
    using Valvabex.Generics.Business.Events;
    using Valvabex.Products;
    using Valvabex.Protocols.Sequencer;
    using Valvabex.ProtocolManager.Contracts;
    using Valvabex.Protocols;
    using Valvabex.Results;
    using Valvabex.StorageManager.Contracts;
    using System;
    using System.Threading;
    using System.Threading.Tasks;

    /// <summary>
    /// An instrument accessible using the client
    /// </summary>
    public class Instrument : EventSubParser
    {
        /// <summary>
        /// Gets the public instrument name
        /// </summary>
        public String Name { get { return Product.Name; } }

        /// <summary>
        /// Gets the bool value indicating that this is a simulator
        /// </summary>
        public Boolean IsSimulator { get { return Product.Attributes.HasFlag(ProductAttributes.Simulator); } }

        /// <summary>
        /// Gets the serial number of the product instance (if any)
        /// </summary>
        public String SerialNumber { get { return Product.RuntimeProperties.TryGetStringValue("SerialNumber"); } }

        /// <summary>
        /// Gets the parameter value given the key
        /// </summary>
        /// <param name="key">The unique key to identify the parameter</param>
        /// <returns>The string representation of the value of the parameter corresponding to the key</returns>
        public String GetParameterValue(String key)
        {
            // Throws if the key is absent or its value is null, rather than returning null.
            return Product.Properties[key].Value.ToString();
        }

        private readonly ILog m_logger = Log.Initialize();

        /// <summary>
        /// Guid.Empty means no open session; the run methods refuse to start and abort is ignored
        /// while it holds.
        /// </summary>
        private Guid m_sessionID = Guid.Empty;
        /// <summary>
        /// Holds the task of the run in progress and is reset to Guid.Empty once its result is
        /// fetched, which is how an abort request knows whether a task exists.
        /// </summary>
        private Guid m_taskID = Guid.Empty;

        /// <summary>
        /// Auto-reset, so each finalized signal releases one wait; it is cleared again before every
        /// run so an earlier signal cannot end the next wait early.
        /// </summary>
        private readonly AutoResetEvent m_finalizedEvent = new AutoResetEvent(false);
        private readonly ProtocolHelper m_sessionHelper = new ProtocolHelper();

        internal String VolumeName { get; set; }

        internal Product Product { get; set; }

        /// <summary>
        /// Open a connection
        /// </summary>
        /// <returns>A task that reports it's state asynchronously</returns>
        public Task ConnectAsync()
        {
            return Task.Factory.StartNew(() =>
            {
                m_logger.Info("Connecting to: " + Product.Name);
                // The session ID is written from the worker thread, so it is set only once this
                // task completes; run or abort calls must wait for it.
                m_sessionHelper.StartSession(Product, out m_sessionID);
                m_logger.Info("Connected!");
            });
        }

        /// <summary>
        /// Disconnect any open connection
        /// </summary>
        /// <returns>A task that reports it's state asynchronously</returns>
        public Task DisconnectAsync()
        {
            return Task.Factory.StartNew(() =>
            {
                m_logger.Info("Disconnecting...");
                m_sessionHelper.TerminateSession(m_sessionID);
                // Cleared so later runs fail validation instead of using a terminated session.
                m_sessionID = Guid.Empty;
                m_logger.Info("Disconnected!");

            });
        }

        /// <summary>
        /// Run a protocol (must have an open connection)
        /// </summary>
        /// <param name="protocol">The protocol to run</param>
        /// <param name="subscriber">An optional callback to receive instrument event log</param>
        /// <returns>A task that reports it's state asynchronously</returns>
        public Task RunProtocolAsync(InstrumentProtocol protocol, IEventSub subscriber = null)
        {
            // Checked on the calling thread, so a missing connection throws immediately rather
            // than faulting the returned task.
            Validations.NotEmptyGuid(m_sessionID, "No connection available");
            Validations.NotNull(protocol, "protocol");

            return Task.Factory.StartNew(() => DoRun(protocol.Protocol, subscriber));
        }

        /// <summary>
        /// Run a protocol, get a result and export that result in a form of a file.
        /// </summary>
        /// <param name="protocol">The protocol to execute</param>
        /// <param name="exporterName">The name of the exporter</param>
        /// <param name="fileName">The target file name to export to</param>
        /// <param name="resultName">An optional result name</param>
        /// <param name="ownerName">An optional owner name</param>
        /// <param name="subscriber">An optional subscriber to the instrument event log</param>
        /// <returns>A task that reports it's state asynchronously</returns>
        public Task RunProtocolAndExportAsync(InstrumentProtocol protocol, String exporterName, String fileName, String resultName = null, String ownerName = "", IEventSub subscriber = null)
        {
            Validations.NotEmptyGuid(m_sessionID, "No connection available");
            Validations.NotNull(protocol, "protocol");
            Validations.NotNullNorEmpty(exporterName, "exporterName");
            Validations.NotNullNorEmpty(fileName, "fileName");
            
            return Task.Factory.StartNew(() => {
                var result = DoRun(protocol.Protocol, subscriber);
                // Set before export because the stored item's name and DisplayName tag are taken
                // from it; null stays null when no name is given.
                result.Name = resultName;
                DoExport(result, exporterName, fileName, ownerName);
            });
        }

        /// <summary>
        /// Sends an abort request to the current task (assuming it's running, and the underlying instrument is capable of aborting)
        /// </summary>
        /// <returns>A task that reports it's state asynchronously</returns>
        public Task RequestAbortAsync()
        {
            return Task.Factory.StartNew(() =>
            {
                // Abort uses its own protocol manager connection, so it can run while DoRun is
                // blocked waiting for finalization.
                if (m_sessionID == Guid.Empty)
                    m_logger.Info("Abort request ignored, no session ID");
                else if (m_taskID == Guid.Empty)
                    m_logger.Info("Abort request ignored, no task ID");
                else
                {
                    Valvabex.ProtocolManager.Client client = new ProtocolManager.Client();
                    client.Connect(m_sessionID);
                    try
                    {
                        m_logger.Info("Aborting...");
                        client.Abort(m_taskID);
                    }
                    finally
                    {
                        client.Disconnect();
                    }
                }
            });

        }
        private Result DoRun(Protocol protocol, IEventSub subscriber = null)
        {
            m_logger.InfoFormat("Running: {0}", protocol.Name);
            // Runs on this instrument share one event and one task ID, so overlapping runs would
            // mix their signals.
            m_finalizedEvent.Reset();
            var client = new Valvabex.ProtocolManager.Client();
            client.Connect(m_sessionID);
            try
            {
                // Subscribing before Execute ensures the finalized event for this task cannot
                // arrive unseen.
                client.Events.EventLog.Subscribe(EventType.ProtocolFinalized, this);

                if (subscriber != null)
                    client.Events.EventLog.Subscribe(EventType.ProtocolFinalized, subscriber);

                // The task ID is assigned by reference so ProtocolFinalized and abort requests can
                // match the running task.
                client.Execute(protocol, out m_taskID);
                // Waits without a timeout; if no finalized event arrives for this task the worker
                // thread blocks indefinitely.
                m_finalizedEvent.WaitOne();


                m_logger.Info("Fetching result...");

                client.Retrieve(m_taskID, out Result result);

                // The task is removed only after its result has been retrieved.
                client.Remove(m_taskID);
                client.Events.EventLog.Unsubscribe(EventType.ProtocolFinalized, this);

                if (subscriber != null)
                    client.Events.EventLog.Unsubscribe(EventType.ProtocolFinalized, subscriber);

                // If anything above throws, the task ID and the subscriptions stay set; only the
                // connection is closed.
                m_taskID = Guid.Empty;

                return result;
            }
            finally
            {
                client.Disconnect();
            }
        }

        private void DoExport(Result result, String exporterName, String fileName, String ownerName)
        {
            m_logger.Info("Storing result...");
            var volume = new StorageManager.Client(VolumeName);
            volume.Connect();
            try
            {
                // The result is stored in the volume first, then exported by its ID.
                var item = new StoredItem(result, StoredItemAttributes.None) { Name = result.Name };
                item.Tags = new Generics.ParameterList();
                item.Tags.AddAsParameter("DisplayName", result.Name);
                item.Tags.AddAsParameter("OwnerName", ownerName);
                // DateTime.Now is already local, so the conversion leaves it unchanged.
                item.Tags.AddAsParameter("DateTimeModified", DateTime.Now.ToLocalTime());
                volume.Store(item);
            }
            finally
            {
                volume.Disconnect();
            }

            m_logger.Info("Exporting result...");
            // The exporter ID is derived from the name and metadata type, so the name must match
            // an exporter's Name exactly.
            var exporterID = GuidFactory.FromString(typeof(Valvabex.Results.ExporterMetadata), exporterName);
            var client = new ResultManager.Client();
            client.Connect();
            try
            {
                ExportData data = client.Export(Product, exporterID, StoredItem.GetTypeID(typeof(Result)), result.ID, null);
                // Overwrites any existing file at that path.
                System.IO.File.WriteAllBytes(fileName, data.Data);
            }
            finally
            {
                client.Disconnect();
            }
        }

        /// <summary>
        /// Callback to receive protocol event log
        /// </summary>
        /// <param name="taskID">The task ID that's finalized</param>
        protected override void ProtocolFinalized(Guid taskID)
        {
            // Events for other task IDs are ignored, so finalizations from other tasks never
            // release the wait.
            if (taskID == m_taskID)
                m_finalizedEvent.Set();

        }

        /// <summary>
        /// Gets the string representation of this object
        /// </summary>
        /// <returns>The string representation of this object</returns>
        public override string ToString()
        {
            return Name;
        }

       
    }
}
