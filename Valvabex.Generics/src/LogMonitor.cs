/*
 * A log4net rolling-file appender that also keeps recent logging events in memory and writes
 * incident report files for chosen levels. log4net calls FilterEvent for each event. FilterEvent
 * runs Initialize lazily, trims the in-memory queue and sends Debug, Info, Warn and Error events
 * to Enqueue. Enqueue drops ignored messages and stores the rest, and it may call
 * CreateIncidentReport. A report holds the ToString text of recent queued events, plus tails of
 * recently written log files when ConsolidateReports matches the level. The queue is guarded by a
 * lock on the list, and report writing by a lock on the instance.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using System.Timers;
using Valvabex.Generics.Extensions;
using log4net.Appender;
using log4net.Core;

namespace Valvabex.Generics
{
    public class LogMonitor : RollingFileAppender, IInitializable
    {
        #region Constructors
        /// <summary>
        /// Defaults to a ten minute window and 1000 queued events.
        /// </summary>
        public LogMonitor() : this(TimeSpan.FromMinutes(10), 1000) { }

        public LogMonitor(TimeSpan MaxAge, int MaxCount)
        {
            m_MaxAge = MaxAge;
            m_MaxCount = MaxCount;
            // Byte window read from the end of each log file when consolidating; for example 1000
            // events give 80000 bytes.
            m_MaxSize = MaxCount * 80;
            // Only these four levels get a handler, so Fatal and any other level skip the queue
            // and incident reports and go straight to the base filter.
            m_EventOnLevel.Add(Level.Debug, OnDebug);
            m_EventOnLevel.Add(Level.Info, OnInfo);
            m_EventOnLevel.Add(Level.Warn, OnWarning);
            m_EventOnLevel.Add(Level.Error, OnError);
        }
        #endregion Constructors

        #region Event Handlers
        private Dictionary<Level, Func<LoggingEvent, Boolean>> m_EventOnLevel = new Dictionary<Level, Func<LoggingEvent, Boolean>>();
        private Dictionary<Level, Behavior> m_LevelToBehavior = new Dictionary<Level, Behavior>
        {
            { Level.Debug, Behavior.Debug },
            { Level.Info, Behavior.Info },
            { Level.Warn, Behavior.Warning },
            { Level.Error, Behavior.Error },
            { Level.Fatal, Behavior.Fatal }
        };
        private String[] m_IgnoreMessagesWith = new String[] { "$HPING", "$IPING" };
        private Type[] m_IgnoreExceptionTypes = new Type[] {
            typeof(OperationCanceledException)
        };
        /// <summary>
        /// Levels missing from the map become Disabled, which is zero.
        /// </summary>
        private Behavior TryConvert(Level Source)
        {
            Behavior Target;
            if (m_LevelToBehavior.TryGetValue(Source, out Target))
                return Target;
            return Behavior.Disabled;
        }
        #endregion Event Handlers

        #region Member Variables
        private TimeSpan m_MaxAge;
        private Int32 m_MaxCount;
        private Int32 m_MaxSize;
        /// <summary>
        /// Kept at no more than m_MaxCount entries by FilterEvent; callers lock on the list itself
        /// before touching it.
        /// </summary>
        protected List<LoggingEvent> Queue = new List<LoggingEvent>();
        #endregion

        #region Properties
        public String LogPath { get; set; }
        public String LogName { get; set; }
        public String IncidentReportPath { get; set; }

        /// <summary>
        /// Flag values let IncidentReports, ConsolidateReports and TraceToConsole combine several
        /// levels; All covers every defined flag.
        /// </summary>
        [Flags]
        public enum Behavior
        {
            Disabled = 0,
            Debug = 1,
            Info = 2,
            Warning = 4,
            Error = 8,
            Fatal = 16,
            All = 65535
        }
        public Behavior IncidentReports { get; set; }
        public Behavior ConsolidateReports { get; set; }
        public Behavior TraceToConsole { get; set; }
        #endregion

        #region Methods
        /// <summary>
        /// Called on every filtered event, but does real work only while LogPath is null. When it
        /// runs, it also overwrites TraceToConsole and IncidentReports with defaults.
        /// </summary>
        public virtual void Initialize()
        {
            if (LogPath != null)
                return;

            // Derived from the appender's File setting; a bare file name has an empty directory,
            // hence the fallback to the current directory.
            LogPath = Path.GetDirectoryName(File);
            if (String.IsNullOrEmpty(LogPath))
                LogPath = ".";

            LogName = Path.GetFileNameWithoutExtension(File);
            Console.WriteLine("NAME = " + LogName + ", PATH = " + LogPath);
            IncidentReportPath = Path.Combine(LogPath, "Incidents");
            if (!Directory.Exists(IncidentReportPath))
                Directory.CreateDirectory(IncidentReportPath);

            TraceToConsole = Behavior.Info | Behavior.Warning | Behavior.Error | Behavior.Fatal;
            IncidentReports = Behavior.Error;
        }
        protected virtual StringBuilder AppendConsolidatedReports(StringBuilder MasterReport, DateTime Since)
        {
            // Log files in the top directory only, skipped unless written since the cutoff.
            foreach (String LogFile in Directory.GetFiles(LogPath, "*.log", SearchOption.TopDirectoryOnly))
            {
                FileInfo Info = new FileInfo(LogFile);
                if (Info.LastWriteTime < Since)
                    continue;
                // FileShare.ReadWrite allows reading files that are still open for writing,
                // including this appender's own file.
                using (FileStream FS = new FileStream(LogFile, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
                {
                    using (StreamReader Reader = new StreamReader(FS))
                    {
                        // Reading then starts mid-file, so the first line taken may be partial.
                        if (Reader.BaseStream.Length > m_MaxSize)
                            Reader.BaseStream.Seek(-m_MaxSize, SeekOrigin.End);
                        // At most m_MaxCount non-empty lines are taken, and each is cut to 256
                        // characters.
                        var Lines = Reader.ReadToEnd().Split(new String[] { Environment.NewLine }, StringSplitOptions.RemoveEmptyEntries).Take(m_MaxCount);
                        MasterReport.AppendLine(Environment.NewLine + "== " + LogFile + " ==");
                        foreach (var Line in Lines)
                            MasterReport.AppendLine(Line.Substring(0, System.Math.Min(Line.Length, 256)));
                    }
                }
            }
            return MasterReport;
        }
        protected virtual void CreateIncidentReport(LoggingEvent Event)
        {
            // Stays null until Initialize has run on a path that derives it.
            if (IncidentReportPath == null)
                return;


            // Serializes report writing. Reached from FilterEvent, the queue lock is already held,
            // and ToString takes it again on the same thread, which Monitor allows.
            lock (this)
            {
                Exception Ex = Event.ExceptionObject;
                if (Ex != null && m_IgnoreExceptionTypes.Contains(Ex.GetType()))
                    return;

                DateTime Today = DateTime.Now;
                // hh is a 12-hour clock, so 1 AM and 1 PM both give "01".
                String PartialFilename = Today.ToString("yyyy-MM-dd hh.mm.ss.fff");
                String Line0 = Event.RenderedMessage.Split('\r', '\n').First();
                // Up to 40 characters of the message's first line go into the file name.
                String FullFilename = Path.Combine(IncidentReportPath, (PartialFilename + " - " + LogName + " - " + Line0.Substring(0, System.Math.Min(Line0.Length, 40)).Trim() + ".txt").ToSafeFilename());
                StringBuilder MasterReport = new StringBuilder();
                MasterReport.Append(this.ToString());
                if (ConsolidateReports.HasFlag(TryConvert(Event.Level)))
                    AppendConsolidatedReports(MasterReport, Today - m_MaxAge);
                System.IO.File.WriteAllText(FullFilename, MasterReport.ToString());
            }
        }
        /// <summary>
        /// Returning false makes FilterEvent reject the event, so ignored messages are not written
        /// to the rolling file either.
        /// </summary>
        private Boolean Enqueue(LoggingEvent Event)
        {
            String Message = Event.RenderedMessage;
            foreach (String Pattern in m_IgnoreMessagesWith)
                if (Message.Contains(Pattern))
                    return false;

            // Added before the report is built so that ToString includes this event.
            Queue.Add(Event);
            if (IncidentReports.HasFlag(TryConvert(Event.Level)))
                CreateIncidentReport(Event);
            return true;
        }

        private Boolean OnDebug(LoggingEvent Event) { return Enqueue(Event); }
        private Boolean OnInfo(LoggingEvent Event) { return Enqueue(Event); }
        private Boolean OnWarning(LoggingEvent Event) { return Enqueue(Event); }
        private Boolean OnError(LoggingEvent Event) { return Enqueue(Event); }
        protected override Boolean FilterEvent(LoggingEvent Event)
        {
            lock (this.Queue)
            {
                Initialize();
                // Runs before the level check, so the oldest entry is removed even when the new
                // event is not queued.
                if (this.Queue.Count() == m_MaxCount)
                    this.Queue.RemoveAt(0);

                Func<LoggingEvent, Boolean> OnLevel;
                if (m_EventOnLevel.TryGetValue(Event.Level, out OnLevel))
                    if (!OnLevel(Event))
                        return false;
                // Applies the appender's configured threshold and filters.
                return base.FilterEvent(Event);
            }
        }
        public override string ToString()
        {
            lock (this.Queue)
            {
                StringBuilder SB = new StringBuilder("== " + DateTime.Now.ToString() + " ==" + Environment.NewLine);
                // Only events newer than m_MaxAge are listed, each formatted by FormatToString
                // with 1024.
                DateTime BeginAt = DateTime.Now - m_MaxAge;
                foreach (var Event in this.Queue)
                    if (Event.TimeStamp >= BeginAt)
                        SB.AppendLine(Event.FormatToString(1024));
                return SB.ToString();
            }
        }
        #endregion
    }
}
