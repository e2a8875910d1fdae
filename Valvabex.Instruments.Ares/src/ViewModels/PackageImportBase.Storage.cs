using System.Collections.ObjectModel;
using System.Linq;
using Valvabex.Protocols;

namespace Valvabex.Instruments.Ares.ViewModels
{
  /// <summary>
  /// The storage half of PackageImportBase: the list the Protocols property shows.
  /// </summary>
  public partial class PackageImportBase
  {
    /// <summary>
    /// Reads the protocols stored under the instrument install; the import screens override it
    /// with their own selection (kits' methods, service scripts).
    /// </summary>
    protected virtual ObservableCollection<ProtocolViewModel> ReadProtocolsFromStorage()
    {
      return new ObservableCollection<ProtocolViewModel>(Managers.StorageHelper.RetrieveObjects<Protocol>(Managers.InstallID).Select(p => new ProtocolViewModel(p)));
    }
  }
}
