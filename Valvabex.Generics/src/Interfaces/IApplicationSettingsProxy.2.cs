/*
 * Gives named access to application settings once Connect has linked a provider. It also offers a
 * Collection view, a CommitOnChange flag and explicit CommitChanges.
 */
namespace Valvabex.Generics.Interfaces
{
    public interface IApplicationSettingsProxy
    {
        void Connect(IApplicationSettingsProvider settingsProvider);
        object this[string name] { get; set; }
        IApplicationSettingsContainer Collection { get; }
        bool CommitOnChange { get; }
        void CommitChanges();
        
    }
}
