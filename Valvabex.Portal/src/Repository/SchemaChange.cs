/*
 * Describes one applied schema change script and combines its portal version and revision into a
 * comparable System.Version.
 */
namespace Valvabex.Portal.Repository
{
    using System;

    public class SchemaChange
    {
        public int PortalVersion { get; set; }

        public int PortalRevision { get; set; }

        public string ScriptName { get; set; }

        public DateTime DateApplied { get; set; }

        public Version Version
        {
            get { return new Version(PortalVersion, PortalRevision); }
        }
    }
}
