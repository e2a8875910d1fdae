using System;
using System.Diagnostics;
using System.IO;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Threading;

namespace Valvabex.Generics.Windows
{
    public static class Execute
    {
        /// <summary>
        /// Message representation for return/completion code
        /// </summary>
        /// <example>int Code = ToRun.Execute(); throw new Exception(Code.ToExecuteMessageString());</example>
        /// <returns>Unknown code message if non-documented code passed, otherwise the code type description</returns>
        public static string ToExecuteMessageString(this int ReturnCode) 
        {
            // Only -2 and -1 come from Application itself; other values are the process's own exit
            // code, so a process exiting with -1 or -2 reads the same as a failure or a timeout.
            switch (ReturnCode)
            {
                case -2: return "Execution timed out";
                case -1: return "Execution failure";
                case 0: return "Success";
                case 1: return "Success, redundant";
                default: return string.Format("Unknown code '{0}'", ReturnCode);
            }
        }

        /// <summary>
        /// Execution container for creting a new process
        /// </summary>
        public class ProcessArguments : IValidate
        {
            public ProcessArguments()
            {
                HiddenWindow = true;
                // Every run waits up to 72 hours and asks for elevation unless the caller turns
                // these off.
                Timeout = TimeSpan.FromHours(72);
                SelfElevate = true;
            }
            /// <summary>
            /// Path + Filename of target to execute
            /// </summary>
            public string Path { get; set; }
            /// <summary>
            /// Optional command line arguments
            /// </summary>
            public string Arguments { get; set; }
            /// <summary>
            /// Path to target location
            /// </summary>
            public string WorkingPath { get; set; }
            /// <summary>
            /// Defaults to TRUE, where process window is hidden
            /// </summary>
            public bool HiddenWindow { get; set; }
            /// <summary>
            /// Maximum wait time allowed to process
            /// </summary>
            public TimeSpan Timeout { get; set; }
            public bool SelfElevate { get; set; }

            public void Validate()
            {
                // Only Path is required; the other members may stay null.
                Validations.NotNull(Path, "Filename");
            }

            public override string ToString()
            {
                // Account is this process's user name, read when the string is built.
                return string.Format("Execute '{0}' / StartIn: '{1}' / Arguments: '{2}' / Account:'{3}' / Timeout:'{4}'", Path, WorkingPath, Arguments, Environment.UserName, Timeout.ToString());
            }
        }

        /// <summary>
        /// Execute an application and wait for completion, optionally hiding window (if started application invokes one)
        /// </summary>
        /// <param name="ToExecute">Application filename, command line arguments, start in directory and whether to hide window</param>
        /// <returns>ExitCode of the process or completion status if unsuccessful, see Execute.ToExecuteMessageString()</returns>
        public static int Application(Execute.ProcessArguments ToExecute)
        {
            var handler = new ProcessStartInfo(ToExecute.Path, ToExecute.Arguments)
            {
                WindowStyle = ToExecute.HiddenWindow ? ProcessWindowStyle.Hidden : ProcessWindowStyle.Normal,
                CreateNoWindow = ToExecute.HiddenWindow,
                WorkingDirectory = string.IsNullOrWhiteSpace(ToExecute.WorkingPath) ? Environment.CurrentDirectory : ToExecute.WorkingPath,
            };
            if (ToExecute.SelfElevate)
            {
                // The runas verb only takes effect through shell execute.
                handler.Verb = "runas";
                handler.UseShellExecute = true;
            }

            using (var process = Process.Start(handler))
            {
                try
                {
                    // 72 hours is 259,200,000 ms, within int range; timeouts above about 24.8 days
                    // don't fit the int cast. On timeout the process is left running and only its
                    // handle is released.
                    if (!process.WaitForExit((int)ToExecute.Timeout.TotalMilliseconds))
                        return -2;
                    else
                        return process.ExitCode;
                }
                catch
                {
                    // Any exception while waiting or reading the exit code maps to -1.
                    return -1;
                }
            }
        }

        /// <summary>
        /// Execute an application and wait for completion, optionally hiding window (if started application invokes one)
        /// </summary>
        /// <param name="Filename">Executable file to use for process generation</param>
        /// <param name="Args">Optional command line arguments</param>
        /// <returns>ExitCode of the process or completion status if unsuccessful, see Execute.ToExecuteMessageString()</returns>
        public static int Application(string Filename, string Args, string StartIn=null)
        {
            // Unset members keep the constructor defaults: hidden window, 72-hour timeout and
            // elevation.
            return Application(new Execute.ProcessArguments { Path = Filename, Arguments = Args, WorkingPath = StartIn });
        }

        /// <summary>
        /// Execute an application and wait for completion, optionally hiding window (if started application invokes one)
        /// </summary>
        /// <param name="Filename">Executable file to use for process generation</param>
        /// <returns>ExitCode of the process or completion status if unsuccessful, see Execute.ToExecuteMessageString()</returns>
        public static int Application(string Filename, string StartIn=null)
        {
            return Application(new Execute.ProcessArguments { Path = Filename, WorkingPath = StartIn });
        }
    }
}
