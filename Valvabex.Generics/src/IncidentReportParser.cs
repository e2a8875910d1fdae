using log4net;
using Valvabex.Generics.Extensions;
using System;
using System.Collections.Generic;
using System.Configuration;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;


namespace Valvabex.Generics
{
    /// <summary>
    /// Parses the Incident Reports File and aggregates all the Incident Reports created by all the services and 
    /// the Valvabex Hub. Incidents Reports that are older than the deleteFilesOlderThan configuration parameter 
    /// in the app.config file, are deleted. 
    /// </summary>
    public class IncidentReportParser : IInitializable
    {
        private static ILog Logger = Log.Initialize();

        /// <summary>
        /// Instantiates the parser, looks for the incidents folder, sets the threshold at which Incident Reports will
        /// be grabbed from, delete the old ones and aggregates the rest.
        /// </summary>
        /// <param name="Interval">Interval TimeSpan, used to discriminate Incidents Reports by time of the day</param>
        public IncidentReportParser(TimeSpan Interval)
        {
            // The interval is applied on both sides of now, e.g. one hour gives a two-hour window.
            this.IncidentInterval = Interval;

            this.AggregatedReports = new List<IEnumerable<string>>();

            this.Initialize();
            this.DeleteOldReports();
            this.AggregateReports();
        }

        /// <summary>
        /// Sets the config values from the app.config
        /// </summary>
        public virtual void Initialize()
        {
            // Runs once: a path already set, even by a caller before construction, is kept.
            if (this.LogPath is object)
                return;

            this.LogPath = System.Configuration.ConfigurationManager.AppSettings["pathToIncidents"];
            // Without a configured path, falls back to the directory of the first log4net file
            // appender.
            if (string.IsNullOrEmpty(this.LogPath))
                this.LogPath = Log4netExtensions.TryGetLogfilePath();
            this.IncidentReportPath = Path.Combine(this.LogPath, @"Incidents");
        }

        /// <summary>
        /// Deletes Incident Reports that are older than the deleteFilesOlderThan parameter in the app.config. 
        /// </summary>
        public void DeleteOldReports()
        {
            if (!Directory.Exists(this.IncidentReportPath))
                return;

            //DeleteFilesOlderThan = app.config value in days i.e. logs folder 
            if (string.IsNullOrEmpty(System.Configuration.ConfigurationManager.AppSettings["deleteFilesOlderThan"]))
            {
                Logger.Warn("The date range is not defined in the App.config file. Setting default value to 14 days");
                // Days; a file last written more than this many days before now is deleted.
                this.DeleteOlderFilesTimeSpan = 14;
            }

            else this.DeleteOlderFilesTimeSpan = int.Parse(System.Configuration.ConfigurationManager.AppSettings["deleteFilesOlderThan"]);

            var directory = Directory.GetFiles(this.IncidentReportPath);
            foreach (var file in directory)
            {
                if (File.GetLastWriteTime(file) < DateTime.Now.AddDays(-this.DeleteOlderFilesTimeSpan))
                {
                    File.Delete(file);
                }
            }
        }

        /// <summary>
        /// Aggregates the Incident Reports from the Incidents folder only if the file timestamp is 
        /// within the interval created based on the hour property after removing duplicates. 
        /// </summary>
        public void AggregateReports()
        {
            if (!Directory.Exists(this.IncidentReportPath))
                return;

            // Write times after now are also accepted, up to one interval ahead.
            var startingTime = DateTime.Now.Add(-this.IncidentInterval);
            var endingTime = DateTime.Now.Add(this.IncidentInterval);

            ExtensionsFiles.TryCreateDirectory(this.IncidentReportPath, false);
            var dir = new DirectoryInfo(this.IncidentReportPath);

            var listOfFilesCreators = dir.GetFiles().Where(file => file.LastWriteTime >= startingTime && file.LastWriteTime <= endingTime)
                .Select(@file => @file.Name.Split(' ')).Where(parts => parts.Length > 3).Select(parts => parts[3]);

            // A creator with several files appears once per file, so its reports are gathered
            // repeatedly; the Distinct in ToString removes the repeats.
            foreach (string fileCreator in listOfFilesCreators)
            {
                var listOfFilesToAggregate = dir.GetFiles().Where(fileName => fileName.LastWriteTime >= startingTime &&
                fileName.LastWriteTime <= endingTime && fileName.FullName.Contains(fileCreator));

                var reportsToAggregate = new List<string>();
                foreach (var file in listOfFilesToAggregate)
                {
                    using (var sr = File.OpenText(file.FullName))
                    {
                        // Skips the first line of each file; it is not part of any report.
                        sr.ReadLine();
                        var reports = sr.ReadToEnd();                        
                        // Splits before each line starting with a time like 12:34:56.789, never at
                        // the very start, so each report keeps its timestamp line.
                        var rx = "(?m)^(?!\\A)(?=\\d{2}:\\d{2}:\\d{2}\\.\\d{3})";
                        foreach (var report in Regex.Split(reports, rx))
                        {
                            if (!string.IsNullOrWhiteSpace(report))
                            {
                                // Prefixing the creator makes the timestamp the second token,
                                // which ToString parses for ordering.
                                var reportToAdd = fileCreator + " " + report;
                                reportsToAggregate.Add(reportToAdd);
                            }
                        }
                    }
                }
                var aggregatedReports = reportsToAggregate.Distinct().ToList();
                this.AggregatedReports.Add(aggregatedReports);
            }
        }          

        /// <summary>
        /// Returns the preview message if no Incidents were aggregated or concatenates the Aggregated Reports 
        /// list of lists.
        /// </summary>
        /// <returns>The message to preview all the aggregated Incidents Reports of the day</returns>
        public override string ToString()
        {
            if (this.AggregatedReports.Count <= 0)
                return "None found";

            // Sorts only by time of day, so reports from different days interleave; reports are
            // appended with no separator added.
            return AggregatedReports.SelectMany(x => x).Distinct().Select(x => new { Log = x, Time = TimeSpan.Parse(x.Split(' ')[1]) })
                                    .OrderBy(x => x.Time).ToList().Aggregate(new StringBuilder(), (ag, n) => ag.Append(n.Log)).ToString();
        }

        public TimeSpan IncidentInterval { get; set; }
        public int DeleteOlderFilesTimeSpan { get; set; }
        public string IncidentReportPath { get; set; }
        public string LogPath { get; set; }
        protected List<IEnumerable<string>> AggregatedReports { get; set; }
    }
}
