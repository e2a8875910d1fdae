/*
 * Exposes an audit record's operation and message as strings for binding. The record is converted
 * once in the constructor, and each getter reads that converted copy, while the setters discard
 * any value written.
 */
namespace StorageBrowser
{
    using Valvabex.Generics.Business;
    using Valvabex.StorageManager.Contracts;

    public class AuditRecordViewModel : ItemViewModel
    {
        private readonly AuditRecord m_protocol;

        public AuditRecordViewModel(StoredItem item) : base(item)
        {
            m_protocol = item.As<AuditRecord>();
        }

        public string Operation
        {
            get
            {
                return m_protocol.Operation;
            }

            // Ignores the value, so edits from a view never reach the record or the stored item.
            set
            {
                // No supported yet.
            }
        }

        public string Message
        {
            get
            {
                return m_protocol.Message;
            }

            set
            {
                // No supported yet.
            }
        }
    }
}
