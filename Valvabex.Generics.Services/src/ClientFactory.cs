using log4net;
using System;
using System.Collections.Generic;
using System.ServiceModel;

namespace Valvabex.Generics.Services
{
    /// <summary>
    /// Provides methods for creating client proxies for a WCF Service Endpoint
    /// </summary>
    public static class ClientFactory<TClient> where TClient : class
    {
        private static ILog Logger = Log.Initialize();

        /// <summary>
        /// Creates a new instance of the Client
        /// </summary>
        /// <param name="ContextID">The ContextID passed to the Client constructor, default is null (parameterless constructor)</param>
        /// <returns>A New Instance of a Client</returns>
        public static TClient Create(string ContextID = null, int WaitTimeMSec = 3000)
        {
            TClient client = default(TClient);
            try
            {
                // A null ContextID selects the parameterless constructor; any other value,
                // including an empty string, is passed to a constructor taking one string
                // argument.
                client = (ContextID == null ? Activator.CreateInstance<TClient>() : (TClient)Activator.CreateInstance(typeof(TClient), ContextID));
            }
            catch (Exception ex)
            {
                Logger.Warn("Failed - " + ex.Message);
                // Any construction failure, such as a missing matching constructor, is logged and
                // rethrown wrapped with the client type name.
                throw new TypeInitializationException(typeof(TClient).FullName, ex);
            }
            return client;
        }
        /// <summary>
        /// Throws on the first failing id, so no partial array is returned; a null ContextID entry
        /// uses the parameterless constructor.
        /// </summary>
        public static TClient[] CreateMultiple(string[] ContextIDs, int WaitTimeMSec = 3000)
        {
            var Result = new List<TClient>();

            foreach (string contextID in ContextIDs)
            {
                var client = Create(contextID, WaitTimeMSec);
                // Create either returns an instance or throws, so this check only guards against a
                // null result.
                if (client != null)
                {
                    Result.Add(client);
                }
            }
            return Result.ToArray();
        }
    }
}
