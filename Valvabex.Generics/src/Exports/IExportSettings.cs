/*
 * Identifiable export settings that hold the auto-export, export, last-browsed and logs export
 * paths.
 */
namespace Valvabex.Generics.Exports
{
    public interface IExportSettings : IIdentifiable
    {
        string AutoExportPath { get; set; }
        string ExportPath { get; set; }
        string LastBrowsedExportPath { get; set; }
        string LogsExportPath { get; set; }
    }
}
