/*
 * Stops a ServiceHost without a failed stop escaping: Close is tried first, and if it throws, the
 * error is logged when a logger is given and Abort is tried, ignoring any Abort failure.
 */
using log4net;
using System;
using System.ServiceModel;

namespace Valvabex.Generics.Services.Extensions
{
    public static class ServiceHostExtensions
    {
        /// <summary>
        /// Assert the host is stopped. If the Close fails then Abort will be performed
        /// </summary>
        public static void TryClose(this ServiceHost Host, ILog Logger = null)
        {
            // A null host is a no-op, so callers can pass a host that was never created.
            if (Host == null)
            {
                return;
            }
            try
            {
                Host.Close();
            }
            catch (Exception ex)
            {
                if (Logger != null)
                {
                    Logger.Error("Service Failed to Stop, Aborting.", ex);
                }
                // Abort forces the host down; its own exception is swallowed so TryClose does not
                // throw from here.
                try
                {
                    Host.Abort();
                }
                catch
                {
                }
            }
        }
    }
}
