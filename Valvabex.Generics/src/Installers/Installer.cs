using System;
using System.IO;
using System.Linq;
using System.Text;

using Microsoft.Win32;

using log4net;

using Valvabex.Generics.Extensions;

namespace Valvabex.Generics.Installers
{
    /// <summary>
    /// Provides Installation services to derived components.
    /// </summary>
    /// <remarks>
    /// Installation job can be run once using the  Execute method. While all job files must be compelte to process one,
    /// the actual command itself is not checked for correctness.
    /// </remarks>
    public class Installer
    {
        ILog m_Logger;
        string m_BasePath;

        #region Constructor(s)


        public Installer()
            : base()
        {
            m_BasePath = Installed.CommonPlatform;
            try
            {
                m_Logger = Log.Initialize();
            }
            catch
            {
                //WC: Logging shouldn't cause a failure.
            }
        }
        #endregion

        #region Helpers

        /// <summary>
        /// (literally) Processes all scoped preproceesors, macros etc.
        /// </summary>
        /// <param name="Command">A command string.</param>
        /// <returns>A string.</returns>
        protected virtual string ExpandRegistry(string Command)
        {
            // Tokens look like {Valvabex\path}. Each one is replaced by the registry value at that
            // path under the Valvabex key.
            var @delim = new string[] { "{Valvabex\\" };

            // Each pass expands the first remaining token. Because the whole result is rescanned,
            // a registry value that itself contains a token is expanded too.
            while(!string.IsNullOrWhiteSpace(Command))
            {
                var split = Command.Split(@delim, 2, StringSplitOptions.None);
                if (1 == split.Length)
                    break; //Complete

                // The uint cast turns a missing '{' (-1) into a very large value. The check
                // therefore passes when there is no '{', or when the first '}' comes before any
                // '{'. It rejects nested braces.
                Validations.IsTrue((uint)split[1].IndexOf('{') > split[1].IndexOf('}'), "Canonical expressions are not supported");
                var sb = new StringBuilder(split[0]);

                var seg = split[1].Split(new[] { "}" }, 2, StringSplitOptions.None);
                Validations.IsTrue(2 == seg.Length, string.Format("Invalid expression: '{0}' is missing a closing scope.", Command));

                sb.Append(LocalRegistry.GetValueByPath(LocalRegistry.Valvabex, seg[0]));
                sb.Append(seg[1]);

                Command = sb.ToString();
            }

            return Command;
        }

        protected virtual string Preprocess(string Command)
        {
            string expr = Command;
            // {Valvabex} is replaced by the platform root first, and only when that root is known.
            // Registry tokens are expanded afterwards.
            if(!string.IsNullOrEmpty(m_BasePath))
                expr = Command.Replace("{Valvabex}", m_BasePath);

            return ExpandRegistry(expr);
        }

        /// <summary>
        /// (helper function) Executes the Command.
        /// </summary>
        ///	
        /// <param name="Command">
        /// The command.
        /// </param>
        protected virtual void Parse(string Command)
        {
            //WC: Validations
            if (string.IsNullOrWhiteSpace(Command))
                return;


            var file = Command.GetAsFullPath();
            string path;
            string arg;
            string wd;

            // Text that does not resolve to a file path is run through cmd /c. A resolved file is
            // started directly from its own folder with no arguments.
            if (null == file)
            {
                path = "cmd";
                arg = string.Format("/c \"{0}\"", Command);
                wd = null;
            }
            else
            {
                path = file;
                wd = Path.GetDirectoryName(file);
                arg = String.Empty;
            }

            var args = new Generics.Windows.Execute.ProcessArguments
            {
                Path = path,
                Arguments = arg,
                WorkingPath = wd
            };

            if (null != m_Logger)
                m_Logger.DebugFormat(args.ToString());

            // The result is only logged. A failing command does not stop the script or mark it as
            // failed.
            var c = Generics.Windows.Execute.Application(args);

            if (null != m_Logger)
                m_Logger.Info(args.ToString() + " => " + c);
        }

        protected virtual void Parse(InstallScript Script)
        {
            Validations.NotNull(Script, "Script");
            if (null == Script.Commands)
                return; //WC: nothing to do.

            if(null != m_Logger)
                m_Logger.InfoFormat("Attempting to install script, {0} command(s) pending", Script.Commands.Length);

            string cmd;
            // Commands are dequeued one by one, so the script empties itself as it runs.
            while(Script.Dequeue(out cmd))
                Parse(Preprocess(cmd));
        }
        #endregion

        #region Member(s)

        /// <summary>
        /// Installs all named packages within the root container
        /// </summary>
        ///	
        /// <param name="Container">
        /// The container.
        /// </param>
        ///	
        /// <param name="Context">
        /// The context.
        /// </param>
        ///	
        /// <returns>
        /// True if the installation was completed.
        /// </returns>
        public bool Execute(RegistryKey Container, InstallContext Context)
        {
            bool Completed = true;
            try
            {
                Validations.NotNull(Container, "Container");
                // Every value name under the container is treated as a queued package. Packages
                // run in ordinal name order.
                var Installed = Container.GetValueNames().ToList();
                if (0 == Installed.Count)
                    return false;
                Installed.Sort();

                if (null != m_Logger)
                    m_Logger.InfoFormat("{0} install packages found", Installed.Count);
                var access = 1;

                foreach (var package in Installed)
                {
                    if (null != m_Logger)
                        m_Logger.InfoFormat("Attempting to install package #{0} of {1}", access++, Installed.Count);

                    // The &= operator keeps going after a failure, so later packages still run.
                    // The overall result is true only if every package succeeds.
                    Completed &= Execute(Container, package, Context);
                }

                return Completed;
            }
            catch(Exception e)
            {
                if(null != m_Logger)
                    m_Logger.Error(e.Message);
                return false;
            }
        }

        /// <summary>
        /// Installs the script referenced by Name.
        /// </summary>
        public bool Execute(RegistryKey Container, string Name, InstallContext Context)
        {
            Validations.NotNull(Container, "Container");
            Validations.NotNull(Context, "Context");

            try
            {
                var value = Container.GetValue(Name);
                if (null == value)
                    return false; //WC: no install now.

                // The payload must be a string value holding a packed InstallScript.
                Validations.IsTrue(value is string, "Invalid Install Payload");

                var specific = Compression.Unpack<InstallScript>(value as string);
                var result = Execute(specific, Context);

                // The registry entry is deleted only after a successful run, so a failed package
                // stays queued and is retried on a later pass.
                if (result)
                    InstallerExtensions.ClearInstall(Container, Name);

                return result;
            }
            catch(Exception e)
            {
                if(null != m_Logger)
                    m_Logger.Warn("Installation Failure", e);
                return false;
            }
        }

        /// <summary>
        /// Installs the script.
        /// </summary>
        ///	
        /// <param name="Script">
        /// The script.
        /// </param>
        ///	
        /// <param name="Context">
        /// The context.
        /// </param>
        ///	
        /// <returns>
        /// True if installed.
        /// </returns>
        public bool Execute(InstallScript Script, InstallContext Context)
        {
            lock (this)
            {
                Validations.NotNull(Script, "Script");
                Validations.NotNull(Context, "Context");

                // Validation happens outside the try block, so a script whose signature does not
                // match its commands throws rather than returning false. The caller above catches
                // it.
                Script.Validate();
                try
                {
                    if (null != m_Logger)
                        m_Logger.InfoFormat("Install Name: '{0}'", Context.Name);

                    Parse(Script);
                    if (null != m_Logger)
                        m_Logger.Info("Script installed successfully");
                }
                catch (Exception e)
                {
                    if (null != m_Logger)
                        m_Logger.Error(e.Message);
                    return false;
                }

                return true;
            }
        }

        /// <summary>
        /// Packs a script to a transportable format.
        /// </summary>
        public static string Export(InstallScript Script)
        {
            Validations.NotNull(Script, "Script");
            return Compression.Pack(Script);
        } 
        #endregion
    }
}
