using log4net;
using System;
using System.Collections.Generic;
using System.Threading;
using System.Xml;

namespace Valvabex.Generics
{
    /// <summary>
    /// Miscellaneous utility class to perform common operations easily.  
    /// </summary>
    public static class Utilities
    {
        public const string MutexValvabexHubAdmin = "ValvabexHubAdmin";

        private static Dictionary<string, Mutex> NamedMutexes = new Dictionary<string, Mutex>();

        /// <summary>
        /// Safe initialize and create a Mutex of a particular context specified by name
        /// </summary>
        public static void ObtainUniqueOwnership(string ContextName = "Default", int WaitTimeoutSec = 1800)
        {
            bool InitializedNew = false;
            // A mutex name already present means another holder may own it; only then do we wait,
            // up to WaitTimeoutSec (default 1800 seconds, 30 minutes).
            Mutex Ownership = new Mutex(true, ContextName, out InitializedNew);

            if (!InitializedNew) // failed to claim ownership, wait
                Validations.IsTrue(Ownership.WaitOne(TimeSpan.FromSeconds(WaitTimeoutSec)), "Mutex failed to release", true);

            // If the same context is obtained twice, only the first mutex is kept; the later one
            // is released and disposed at once.
            lock (NamedMutexes)
                if (!NamedMutexes.ContainsKey(ContextName))
                    NamedMutexes.Add(ContextName, Ownership);
                else
                {
                    Ownership.ReleaseMutex();
                    Ownership.Dispose();
                }
        }

        /// <summary>
        /// Safe release and dispose of a named mutex
        /// </summary>
        public static void ReleaseUniqueOwnership(string ContextName = "Default")
        {
            lock (NamedMutexes)
                if (NamedMutexes.TryGetValue(ContextName, out Mutex OwnershipToRelease))
                {
                    // Removed before releasing so a failed ReleaseMutex cannot leave a stale entry
                    // behind.
                    NamedMutexes.Remove(ContextName);
                    OwnershipToRelease.ReleaseMutex();
                }
        }
    }

    public class MutexExecution
    {
        public MutexExecution(string Identifier, Action Execute, TimeSpan? Timeout = null)
        {
            // Derives the mutex name from the identifier, so the same identifier, e.g. a context
            // filename, maps to the same cross-process lock.
            var UniqueId = GuidFactory.FromString(this.GetType(), Identifier).ToString();
            // No timeout means a zero wait: a held mutex fails at once instead of blocking.
            var TimeoutTimespan = Timeout.HasValue ? Timeout.Value : TimeSpan.Zero;

            bool NoPreExistingMutex;
            using (var Ownership = new Mutex(true, UniqueId, out NoPreExistingMutex))
            {
                try
                {
                    if (!NoPreExistingMutex)
                        Validations.IsTrue(Ownership.WaitOne(TimeoutTimespan), $"Mutex '{Identifier}' timed out", true);

                    // Reached only once ownership is held, so the finally block releases exactly
                    // when this instance owns the mutex.
                    NoPreExistingMutex = true;
                    Execute();
                }
                finally
                {
                    if (NoPreExistingMutex)
                        Ownership.ReleaseMutex();
                }
            }
        }
    }
}
