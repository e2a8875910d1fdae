/*
 * Wraps a Protocol Manager client to create, connect to, list and terminate sessions, and logs
 * each action to the debug console. A session can be named by GUID text or by the name of its
 * managed product. GetID turns either form into an identifier before Connect or Terminate call the
 * client. Create builds session properties around a stored product, lets the client open the
 * session, and copies the new identifier to the clipboard. Connection state is not stored here; it
 * is read from the client's session ID each time it is asked for.
 */
using Valvabex.Generics;
using Valvabex.Generics.Windows;
using Valvabex.Products;
using Valvabex.ProtocolManager;
using Valvabex.ProtocolManager.Contracts;
using Valvabex.Sessions;
using Valvabex.StorageManager.Retrievers;
using Valvabex.Utilities.Common;
using System;
using System.Linq;

namespace Valvabex.Utilities.PAdmin.Managers
{
    internal class SessionManager
    {
        #region Construction

        readonly Client client;

        internal SessionManager(Client client)
        {
            // The client is checked once here, and every operation below reuses it.
            Validations.NotNull(client, "Invalid Protocol Manager client");

            this.client = client;
        }

        #endregion Construction

        #region Operations

        internal bool Connected
        {
            // An empty GUID from the client means no session is attached.
            get { return ID != Guid.Empty; }
        }

        internal Guid ID
        {
            get { return client.SessionID; }
        }

        internal void Connect(string session)
        {
            var id = GetID(session);

            client.Connect(id);

            LogManager.DebugConsole(LogManager.Log, string.Format("Connected to session '{0}'", id), "- ", ConsoleColor.White, ConsoleColor.Black);
        }

        internal void Create(string product_name, string volume)
        {
            Product product = new StoredProduct(product_name, volume);
            Validations.NotNull(product, string.Format("Failed to find product '{0}'", product_name), true);

            var id = Guid.Empty;
            var status = SessionStatus.Unknown;

            var properties = new SessionProperties() { ManagedProduct = product };
            // The client fills id and status through out parameters; status is not read
            // afterwards.
            client.Connect(properties, out id, out status);

            LogManager.DebugConsole(LogManager.Log, string.Format("Created session '{0}' for product '{1}'",
                id, properties.ManagedProduct.Name), "- ", ConsoleColor.White, ConsoleColor.Black);

            // Copying the identifier lets it be pasted back as the session argument of Connect or
            // Terminate.
            Clipboard.CopyThis(id.ToString());
        }
        
        internal SessionContexts Enumerate()
        {
            SessionContexts results;
            client.EnumerateSessions(out results);

            return results;
        }

        /// <summary>
        /// Text that parses as a GUID is used as is, without checking that such a session exists.
        /// Any other text is matched against the ManagedProduct name of each listed session, and
        /// the first match wins. An unmatched name leaves id empty, so the IsTrue check fails.
        /// </summary>
        Guid GetID(string name)
        {
            var id = Guid.Empty;

            //if name can be parsed as guid, don't find it
            try
            {
                //user provided the id
                id = new Guid(name);
            }
            catch
            {
                //otherwise, get by friendly name
                var sessions = Enumerate();
                client.EnumerateSessions(out sessions);

                var match = sessions.FirstOrDefault(s => s.Value.Properties.ManagedProduct.Name == name);
                // When nothing matches, FirstOrDefault yields a default pair with a null Value,
                // and that case maps to Guid.Empty.
                id = match.Value != null ? match.Value.ID : Guid.Empty;
                Validations.IsTrue(id != Guid.Empty, string.Format("Failed to find session '{0}'", name));
            }

            return id;
        }

        internal void Terminate(Guid id)
        {
            Validations.NotEmptyGuid(id, "Invalid session identifier");

            client.Terminate(id);

            LogManager.DebugConsole(LogManager.Log, string.Format("Terminated session '{0}'", id), "- ", ConsoleColor.White, ConsoleColor.Black);
        }

        internal void Terminate(string session)
        {
            // Blank names are rejected before any parsing or lookup.
            Validations.NotNullNorWhiteSpace(session, "Invalid session name");

            var id = GetID(session);

            Terminate(id);
        }

        /// <summary>
        /// Ends the currently connected session. When no session is connected, ID is empty and the
        /// overload's NotEmptyGuid check rejects it.
        /// </summary>
        internal void Terminate()
        {
            Terminate(ID);
        }

        #endregion Operations
    }
}
