/*
 * Holds a shared log4net logger and an extension that logs a debug message, then echoes its first
 * non-empty line to the console in chosen colours.
 */
using System;
using log4net;

namespace Valvabex.Utilities.Common
{
	public static class LogManager
	{
		public static void DebugConsole(this ILog Extended, string Message, string Prefix = "- ", ConsoleColor Foreground = ConsoleColor.White, ConsoleColor Background = ConsoleColor.Black)
		{
			Extended.Debug(Message);

			Console.ForegroundColor = Foreground;
			Console.BackgroundColor = Background;
			// Empty entries are dropped, so a leading newline is skipped and an empty message
			// prints only the prefix.
			string[] split = Message.Split(new string[] { System.Environment.NewLine }, StringSplitOptions.RemoveEmptyEntries);
			Console.WriteLine(Prefix + (split.Length > 0 ? split[0] : string.Empty));
			Console.ForegroundColor = ConsoleColor.White;
			Console.BackgroundColor = ConsoleColor.Black;
		}
		public static ILog Log { get; private set; } = Valvabex.Generics.Log.Initialize();
	}
}
