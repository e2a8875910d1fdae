using System;
using log4net;

namespace Valvabex.Utilities.Common
{
	/// <summary>
	/// Console reporting shared by the command-line utilities
	/// </summary>
	public static class CLI
	{
		public delegate void ShowSyntax(string message);

		/// <summary>
		/// Logs the error; a bad argument is shown with the syntax, anything else in red.
		/// </summary>
		public static void WriteLine(Exception Error, ShowSyntax Syntax, ILog Log)
		{
			Log.Error(Error);
			if (Error is ArgumentException && Syntax != null)
				Syntax(Error.Message);
			else
				Log.DebugConsole(Error.Message, "! ", ConsoleColor.Red, ConsoleColor.Black);
		}
	}
}
