/*
 * Maps a parsed target name to its assay target through the template's TargetMaps, falling back to
 * the import name.
 */
namespace Valvabex.Portal.Concentration
{
    using System.Linq;
    using Valvabex.Portal.Concentration;

    public static class Extensions
    {
        public static string GetAssayTarget(this ConcentrationImportTemplate template, string importTarget)
        {
            if (template.TargetMaps == null)
            {
                return importTarget;
            }

            // Matching is exact, and SingleOrDefault throws if two maps share one ImportTarget.
            var mappedValue = template.TargetMaps.SingleOrDefault(t => t.ImportTarget == importTarget);
            return mappedValue == null ? importTarget : mappedValue.AssayTarget;
        }
    }
}
