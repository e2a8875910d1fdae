/*
 * Reads and writes a whole settings container at once, and reports FullSyncOnWrite.
 */
namespace Valvabex.Generics.Interfaces
{
    public interface IApplicationSettingsProvider
    {
        void ReadAll(out IApplicationSettingsContainer settings);
        void WriteAll(IApplicationSettingsContainer settings);
        bool FullSyncOnWrite { get; }
    }

}
