/*
 * Logs a message at Debug level through a log4net ILog extension and echoes its first non-empty
 * line to the console in the given colours, then restores white on black.
 */
using System;
using log4net;

namespace SAdmin
{
    internal static class ProgramExtensions
    {
        public static void DebugConsole(this ILog Extended,
                                        string Message,
                                        string Prefix = "- ",
                                        ConsoleColor Foreground = ConsoleColor.White,
                                        ConsoleColor Background = ConsoleColor.Black)
        {
            Extended.Debug(Message);
            Console.ForegroundColor = Foreground;
            Console.BackgroundColor = Background;
            // Blank lines are dropped, so a message that starts with a newline still shows its
            // first text line, and an empty message prints only the prefix.
            var NewLineMessage = Message.Split(new string[] { Environment.NewLine }, StringSplitOptions.RemoveEmptyEntries);
            Console.WriteLine(Prefix + (NewLineMessage.Length > 0 ? NewLineMessage[0] : string.Empty));
            Console.ForegroundColor = ConsoleColor.White;
            Console.BackgroundColor = ConsoleColor.Black;
        }
    }

}
