/*
 * Runs pending install requests through an Installer under a shared static context, and lets other
 * threads wait for that run. ProcessPending publishes the context in a volatile field before
 * executing. WaitOnPending returns true if no context has been published, otherwise the result of
 * waiting on it for InstallationWaitTimeout (30 seconds by default).
 */
using Microsoft.Win32;
using Valvabex.Generics.Installers;
using log4net;
using System;

namespace Valvabex.Generics.Services
{
    public static class InstallerFactory
    {
        static InstallerFactory()
        {
            m_ActiveContext = null;
            Logger = Log.Initialize();
            InstallationWaitTimeout = TimeSpan.FromSeconds(30);
        }

        static private volatile InstallContext m_ActiveContext = null;

        static internal ILog Logger;

        static public TimeSpan InstallationWaitTimeout { get; set; }

        static public bool WaitOnPending()
        {
            // With no run started yet there is nothing to wait for, so the wait counts as done.
            if (m_ActiveContext == null)
            {
                return true;
            }
            return m_ActiveContext.WaitOne(InstallationWaitTimeout);
        }

        public static void ProcessPending(TimeSpan? WaitTimeout = null)
        {
            try
            {
                Logger.Info("Checking for pending install requests");
                // The context is stored in the field before Execute runs, so a concurrent
                // WaitOnPending waits on this run.
                using (m_ActiveContext = new InstallContext(LocalRegistry.Install, WaitTimeout))
                {
                    new Installer().Execute(LocalRegistry.Install, m_ActiveContext);
                }
            }
            catch (Exception ex)
            {
                // Any failure, including one from building the context, is logged at Info level
                // and not rethrown.
                Logger.Info(ex.Message);
            }
        }
    }
}
