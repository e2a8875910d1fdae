using System;
using System.Configuration;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using log4net;
using log4net.Core;
using log4net.Appender;
using System.Collections.Generic;
using log4net.Layout;
using log4net.Repository.Hierarchy;
using System.Linq;

namespace Valvabex.Generics
{
    public static class Log
    {
        public static string ConfigFilename = string.Empty;

        private static List<string> m_AlreadyLogged = new List<string>();

        private static void Configure()
        {
            if (!string.IsNullOrEmpty(ConfigFilename))
                return;

            try
            {
                string Filename = ConfigurationManager.AppSettings["log4net.ConfigFile"];
                if (string.IsNullOrEmpty(Filename))
                    throw new ConfigurationErrorsException("Missing log4net entry");

                if (!Path.IsPathRooted(Filename))
                    Filename = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, Filename);

                if (!File.Exists(Filename))
                    throw new ConfigurationErrorsException(Filename + " cannot be found");

                log4net.Config.XmlConfigurator.Configure(new FileInfo(Filename));
                ConfigFilename = Filename;
            }
            catch (Exception)
            {
                DefaultSetup();
                ConfigFilename = "Default"; // prevent us from attempting more than once
            }
        }

        private static void DefaultSetup()
        {
            var Hier = (Hierarchy)LogManager.GetRepository();
            var NullPattern = new PatternLayout { ConversionPattern = "%date [th%-2thread] %-5level %logger - %message%newline" };
            NullPattern.ActivateOptions();
            var CodeAssembly = (Assembly.GetEntryAssembly() ?? Assembly.GetExecutingAssembly()).GetName().Name; // name of the assembly/module executing (no entry assembly under a test host)
            string Path2Exe = System.IO.Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), @"Valvabex\Logs\" + CodeAssembly + ".log");

            var Default = new RollingFileAppender
            {
                AppendToFile = true,
                File = Path2Exe,
                Layout = NullPattern,
                MaxSizeRollBackups = 5,
                MaximumFileSize = "10MB",
                DatePattern = "MMdd",
                RollingStyle = RollingFileAppender.RollingMode.Size,
                StaticLogFileName = true
            };
            Default.ActivateOptions();

            Hier.Root.AddAppender(Default);
            Hier.Root.Level = Level.All;
            Hier.Configured = true;
            LogManager.GetLogger(Assembly.GetExecutingAssembly().FullName).InfoFormat("== Default logger configuration invoked ==");
        }

        private static void initmessage(ILog log)
        {
            if (m_AlreadyLogged.Contains("root"))
                return;

            var Origin = Assembly.GetCallingAssembly();
            log.InfoFormat("== Initialized:  {0} ==", ConfigFilename);
            log.InfoFormat("== Dot NET:      {0} ==", Origin.ImageRuntimeVersion);
            log.InfoFormat("== Platform:     v{0} ==", Origin.GetName().Version);

            var Timezone = TimeZone.CurrentTimeZone;
            var Now = DateTime.Now;
            log.InfoFormat("== Timezone:     {0}{1} == ", Timezone.DaylightName, Timezone.IsDaylightSavingTime(Now) ? " (DST)" : string.Empty);
            log.InfoFormat("== UTC:          {0} == ", DateTime.UtcNow);
            log.InfoFormat("== UTC Offset:   {0} == ", Timezone.GetUtcOffset(Now).ToString());

            var Entry = Assembly.GetEntryAssembly();
            if (Entry != null)
            {
                log.InfoFormat("== Entry:        v{0} (assembly) ==", Entry.GetName().Version);
                log.InfoFormat("== Entry:        v{0} (file) ==", FileVersionInfo.GetVersionInfo(Entry.Location).ProductVersion);
            }
            m_AlreadyLogged.Add("root"); // disallow any further messaging
        }

        public static ILog Initialize(string LogName)
        {
            if (!m_AlreadyLogged.Contains("root"))
                Log.Initialize();
            
            var Logger = log4net.LogManager.GetLogger(LogName);
            if (!m_AlreadyLogged.Contains(LogName))
            {
                Logger.DebugFormat("== Initialized {0}", LogName);
                m_AlreadyLogged.Add(LogName);
            }
            return Logger;
        }

        public static ILog Initialize()
        {
            Configure();

            var Trace = new StackTrace();
            ILog Instance;
            try
            {
                Instance = LogManager.GetLogger(Trace.GetFrame(1).GetMethod().DeclaringType);
            }
            catch
            {
                Instance = LogManager.GetLogger(Assembly.GetExecutingAssembly().FullName);
            }

            initmessage(Instance);
            return Instance;
        }

        public static void DebugOnly(this ILog Log, object ToLog, string Format = null)
        {
#if DEBUG
            if (Format != null)
                Log.DebugFormat(Format, ToLog);
            else
                Log.Debug(ToLog);
#endif
        }
    }
}
