/*
 * Helpers over log4net. One renders a logging event as one text line: the timestamp, the padded
 * level, the last segment of the logger name and a truncated message, followed by any exception
 * details. The other searches the current loggers' repositories for a file appender and returns
 * the folder of its log file.
 */
using log4net;
using log4net.Appender;
using log4net.Core;
using System;
using System.IO;
using System.Linq;

namespace Valvabex.Generics
{
    public static class Log4netExtensions
    {
        public static string GetLoggerNameFocused(this LoggingEvent Event) => Event.LoggerName.Split('.').Last();
        public static string FormatToString(this LoggingEvent Event, int MaxMessageLength = 1024)
        {
            // hh is a 12-hour clock with no AM/PM marker, so 14:05 and 02:05 both print as 02:05.
            string Timestamp = Event.TimeStamp.ToString("hh:mm:ss.fff");
            string Level = $"{Event.Level,-5}"; // this pads the level to 5 characters, left aligned
            string LoggerName = Event.GetLoggerNameFocused();

            string Message = string.Empty;
            // Messages of MaxMessageLength characters or more are cut to exactly that many; with
            // the default 1024, a 1500-character message keeps its first 1024.
            if (Event.RenderedMessage != null)
                Message = Event.RenderedMessage.Length < MaxMessageLength ? Event.RenderedMessage : Event.RenderedMessage.Substring(0, MaxMessageLength);

            Event.GetExceptionString();

            string Result = Timestamp + " " + Level + " " + LoggerName + " - " + Message;
            if (Event.ExceptionObject != null)
            {
                Result += $"\n   {Event.ExceptionObject.GetType()} - '{Event.ExceptionObject.Message}'";
                Result += "\n" + Event.ExceptionObject.StackTrace;
                // Each inner exception adds only its type and message, not its stack trace.
                for (Exception InnerException = Event.ExceptionObject.InnerException; InnerException != null; InnerException = InnerException.InnerException)
                    Result += $"\n   inner: {InnerException.GetType()} - '{InnerException.Message}'";
            }

            return Result;
        }

        public static string TryGetLogfilePath()
        {
            foreach (ILog Logger in LogManager.GetCurrentLoggers())
            {
                FileAppender Result = Logger.Logger.Repository.GetAppenders().FirstOrDefault(a => a is FileAppender) as FileAppender;
                if (Result != null && !string.IsNullOrEmpty(Result.File))
                {
                    string PathDirectory = Path.GetDirectoryName(Result.File);
                    if (Directory.Exists(PathDirectory))
                        return PathDirectory;
                }
            }
            // Reached when no file appender has a file whose directory exists.
            return null;
        }       
    }
}
