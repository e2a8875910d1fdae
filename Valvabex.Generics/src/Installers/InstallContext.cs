using System;
using System.Threading;

using Microsoft.Win32;

namespace Valvabex.Generics.Installers
{
    /// <summary>
    /// Track Installation progress across multiple processes
    /// </summary>
    public sealed class InstallContext : IDisposable
    {
        #region IDisposable member

        private bool m_Disposed = false;

        #endregion

        #region Helpers

        private Mutex AssertInProgress(string ContextName, TimeSpan? WaitTimeout)
        {
            //WC: Attempt to obtain sync. object from a mutex object
            bool created;
            // The mutex name is derived from the context name, so every process using the same
            // name shares one system-wide mutex. Ownership is requested as it is created.
            Mutex result = new Mutex(true, GuidFactory.FromString(GetType(), ContextName).ToString(), out created);

            // When this call created the mutex, it already owns it, so no wait is needed.
            if (created)
                return result; //WC: unless the creating thread get orphaned this should be ok

            //WC: Attempt to wait on an existing mutex object
            if (null == WaitTimeout)
                Validations.IsTrue(created, //WC: create failed
                    string.Format("Installation '{0}' is already in progress", 
                    ContextName));
            else
                Validations.IsTrue(result.WaitOne(WaitTimeout.Value), //WC: mutex wait timeout
                    string.Format("Installation '{0}' is already in progress, timeout expired", 
                    ContextName));

            return result;
        }
        #endregion

        #region Constructor(s)

        public InstallContext(string ContextName, TimeSpan? WaitTimeout)
            : base()
        {
            Name = ContextName;

            Sync = AssertInProgress(Name, WaitTimeout);
        }

        public InstallContext(RegistryKey ContextScope, TimeSpan? WaitTimeout)
            : this(ContextScope.Name, WaitTimeout)
        {
        }
        #endregion

        #region Member

        public string Name { get; internal set; }
        internal Mutex Sync { get; set; }

        public bool WaitOne(TimeSpan? WaitTimeout)
        {
            //WC: No sync. obj. implies the caller has completed prior.
            if(null == Sync)
                return true; //WC: nothing to wait on.

            return null == WaitTimeout ? Sync.WaitOne() : Sync.WaitOne(WaitTimeout.Value);
        }
        #endregion

        #region IDisposable Members

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        void Dispose(bool Disposing)
        {
            if (!m_Disposed)
            {
                try
                {
                    if (Disposing)
                    {
                        if (null != Sync)
                        {
                            // ReleaseMutex must run on the thread that acquired the mutex. Release
                            // failures are logged and swallowed, and the context still counts as
                            // disposed.
                            Sync.ReleaseMutex();
                            Sync = null;
                        }
                    }
                }
                catch (Exception e)
                {
                    try
                    {
                        Log.Initialize().Error(e);
                    }
                    catch
                    {
                    }
                }
                finally
                {
                    m_Disposed = true;
                }
            }
        }
        #endregion
    }
}
