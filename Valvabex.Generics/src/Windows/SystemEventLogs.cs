using System;
using System.Diagnostics;
using System.IO;
using System.Linq;

namespace Valvabex.Generics.Windows
{
    /// <summary>
    /// Exports the entries of the machine's event logs.
    /// </summary>
    public static class SystemEventLogs
    {
        /// <summary>
        /// Writes one tab-separated line (time, log, source, type, message) per entry written
        /// since Since, from every event log that can be read; Append adds to an existing file.
        /// </summary>
        public static void WriteEventLogs(string Filename, DateTime Since, bool Append)
        {
            Validations.NotNullNorWhiteSpace(Filename, "Filename");
            using (var Writer = new StreamWriter(Filename, Append))
                foreach (var Log in EventLog.GetEventLogs())
                {
                    try
                    {
                        foreach (var Entry in Log.Entries.Cast<EventLogEntry>().Where(e => e.TimeGenerated >= Since))
                            Writer.WriteLine(string.Join("\t", Entry.TimeGenerated.ToString("s"), Log.Log, Entry.Source, Entry.EntryType,
                                (Entry.Message ?? string.Empty).Replace(Environment.NewLine, " ")));
                    }
                    catch (Exception Ex)
                    {
                        // A log this account may not read is noted and skipped.
                        Writer.WriteLine(string.Join("\t", DateTime.Now.ToString("s"), Log.Log, "-", "Error", Ex.Message));
                    }
                }
        }
    }
}
