/*
 * Defines a settings helper that exposes export settings and a default export folder, is
 * initialized with an IStorageHelper and an optional identifier, and can be saved.
 */
namespace Valvabex.Generics
{
    public interface ISettingsHelper
    {
        string DefaultExportFolder { get; }

        Valvabex.Generics.Exports.IExportSettings ExportSettings { get; }

        void Initialize(IStorageHelper storage_helper, string identifier = null);

        void Save();
    }
}
