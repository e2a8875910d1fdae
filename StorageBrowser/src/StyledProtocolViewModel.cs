/*
 * Protocol view model chosen for styled protocols, with all of its behaviour taken from the base
 * class.
 */
namespace StorageBrowser
{
    using Valvabex.StorageManager.Contracts;

    public class StyledProtocolViewModel : ProtocolViewModel
    {
        public StyledProtocolViewModel(StoredItem item) : base(item)
        {
        }
    }
}
