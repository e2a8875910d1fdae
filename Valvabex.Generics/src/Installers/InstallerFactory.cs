using System;

using log4net;

namespace Valvabex.Generics.Installers { 

    /// <summary>
    /// Provides an access point for installing the software.
    /// </summary>
    public static class InstallerFactory
    {
        #region Member(s)

        private static volatile InstallContext m_ActiveContext;

        internal static ILog Logger;

        #endregion

        #region Member(s)

        /// <summary>
        /// Gets or sets the max amount of time to wait on an in progress installation to complete.
        /// </summary>
        ///	
        /// <value>
        /// The installation wait timeout.
        /// </value>
        public static TimeSpan InstallationWaitTimeout { get; set; }

        #endregion

        #region Constructor(s)

        static InstallerFactory()
        {
            try
            {
                Logger = Log.Initialize();
            }
            catch
            {
                Logger = null;
            }

            InstallationWaitTimeout = TimeSpan.FromSeconds(30);
        }

        #endregion

        #region Member(s)

        /// <summary>
        /// Processes the pending installations.
        /// </summary>
        public static bool WaitOnPending()
        {
            //WC: NOP - installation is indeed complete
            if(null == m_ActiveContext)
                return true;

            // Only a context from a ProcessPending call in this process is seen here. Other
            // processes are reached only through the shared mutex.
            return m_ActiveContext.WaitOne(InstallationWaitTimeout);
        }

        /// <summary>
        /// Processes the pending request, if any.
        /// </summary>
        ///	
        /// <param name="MaxWaitOnInstallationsInProgress">
        /// Maximum wait on installations in progress.
        /// </param>
        public static void ProcessPending(TimeSpan? MaxWaitOnInstallationsInProgress = null)
        {
            //WC: (we want this process to generally fail safe, it will pick up the next pass)
            try
            {
                if (null != Logger)
                    Logger.Info("Checking for pending install requests");

                // The scope's registry name keys the mutex, so installs of the same scope are
                // serialized across processes. The context is disposed, releasing the mutex, once
                // Execute returns.
                using (m_ActiveContext = new InstallContext(LocalRegistry.Install, MaxWaitOnInstallationsInProgress))
                {
                    var installer = new Installer();
                    installer.Execute(LocalRegistry.Install, m_ActiveContext);
                }
            }
            catch(Exception e)
            {
                if (null != Logger)
                    Logger.Info(e.Message);
            }
        }
        #endregion
    }
}
