/*
 * Wraps a protocol manager Client for session, discovery and local Windows service control. Each
 * session and discovery method creates its own Client, does one operation and disconnects it, so
 * no connection is shared between calls. StartSession ends earlier sessions that match the current
 * identity and the product's serial number, then connects a new one. GetProduct and
 * IsSessionActive work from a session ID that StartSession returned. The two service methods find
 * the Windows service whose ServiceName equals Name, wait out any pending transition, issue the
 * needed command, and then wait for the final state.
 */
namespace Valvabex.ClientCore
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Security.Cryptography;
    using System.Security.Principal;
    using System.ServiceProcess;
    using log4net;
    using Valvabex.Generics;
    using Valvabex.Instruments;
    using Valvabex.Products;
    using Valvabex.ProtocolManager;
    using Valvabex.ProtocolManager.Contracts;
    using Valvabex.Security;
    using Valvabex.Sessions;

    /// <summary>
    /// Provides methods for comunicating with the Protocol Manager 
    /// </summary>
    public class ProtocolHelper
    {
        /// <summary>
        /// The logger
        /// </summary>
        protected readonly ILog Logger = Generics.Log.Initialize();

        /// <summary>
        /// Gets the name.
        /// </summary>
        /// <value>
        /// The name.
        /// </value>
        public string Name
        {
            // Used as the ServiceName that StopLocalService and StartLocalService match, so
            // changing it changes which service they control.
            get { return "Valvabex Protocol Manager"; }
        }

        /// <summary>
        /// Gets or sets the session attributes.
        /// </summary>
        /// <value>
        /// The session attributes.
        /// </value>
        public Sessions.SessionAttributes SessionAttributes { get; set; }

        /// <summary>
        /// Starts the session.
        /// </summary>
        /// <param name="product">The product.</param>
        /// <param name="sessionID">The session identifier.</param>
        /// <returns>Returns session status upon initialization.</returns>
        /// <exception cref="TimeoutException">Protocol Manager timeout during initialize</exception>
        public SessionStatus StartSession(Product product, out Guid sessionID)
        {
            Validations.NotNull(product, nameof(product));

            // The finally block disconnects this client even when enumeration, termination or
            // Connect throws, and the exception still reaches the caller.
            var Manager = new Client();
            try
            {
                // The bitwise OR only adds the configured flags to the caller's product and never
                // clears flags already set.
                product.RuntimeProperties.SessionAttributes |= (int)SessionAttributes;

                var productInUse = product.Attributes.HasFlag(ProductAttributes.InUse);
                Logger.InfoFormat("Product ID: {0}, InUse: {1}", product.ID, productInUse);

                Logger.Info("Enumerating sessions...");
                Manager.EnumerateSessions( out var sessions );
                foreach (var session in sessions.Values)
                {
                    Logger.InfoFormat( "Session UserID: {0} Product ID: {1}", session.UserIdentity.Name,
                        session.Properties.ManagedProduct.ID );
                }

                // A session matches when its identity equals a newly constructed Identity under
                // that type's equality and its SerialNumber string equals the product's. The Where
                // runs lazily, when the loop below reads it.
                var sessionsToTerminate = sessions.Values.Where(s => s.UserIdentity == new Identity() &&
                    s.Properties.ManagedProduct.Properties[ "SerialNumber" ].AsString ==
                    product.Properties[ "SerialNumber" ].AsString);

                Logger.Info("Terminating my sessions...");
                // Matching sessions are terminated before Connect, so the new session is the only
                // remaining one for this identity and serial number.
                foreach (var session in sessionsToTerminate)
                {
                    Manager.Terminate(session.ID);
                }

                Logger.InfoFormat("Creating session for serial number {0}", product.GetSerialNumber());
                // sessionID and status come only from this call; if it throws, the exception
                // propagates after the finally disconnects.
                Manager.Connect(new SessionProperties { ManagedProduct = product }, out sessionID, out var status);
                Logger.InfoFormat("Session created ID {0}", sessionID);
                Logger.InfoFormat("Product properties: {0}", product.Properties);
                Logger.InfoFormat("Product runtime properties: {0}", product.RuntimeProperties);
                Logger.InfoFormat("Product default properties: {0}", product.DefaultProperties);
                return status;
            }
            finally
            {
                Manager.Disconnect();
            }
        }

        /// <summary>
        /// Gets the discovery report with current available instruments
        /// </summary>
        /// <remarks>
        /// If no report is available, it will trigger a discovery process
        /// </remarks>
        /// <returns></returns>
        public DiscoveryReport GetDiscoveryReport()
        {
            var Manager = new Client();
            try
            {
                // The keys Updated, Errors and Devices are cast directly, so a missing key or a
                // value of another type makes the method throw.
                var data = Manager.GetDiscoveryReport();
                if (data.Any())
                {
                    return new DiscoveryReport(
                        (DateTime)data["Updated"].Value,
                        (string[])data["Errors"].Value,
                        (string[])data["Devices"].Value);
                }
                else
                {
                    // When the manager returns no entries, an empty report stamped with the local
                    // current time is returned.
                    return new DiscoveryReport(
                        DateTime.Now,
                        new List<string>(),
                        new List<string>());
                }
            }
            finally
            {
                Manager.Disconnect();
            }
        }

        /// <summary>
        /// Checks whether that the session is still active
        /// </summary>
        /// <param name="sessionID">The session identifier.</param>
        /// <returns></returns>
        public bool IsSessionActive(Guid sessionID)
        {
            // ArgumentException derives from SystemException, so its catch must come first; in the
            // reverse order a terminated session would be reported as active. Disconnect is
            // reached only after Connect succeeds.
            try
            {
                Logger.Info("Checking if session is active...");
                var Manager = new Client();
                Manager.Connect(sessionID);
                Manager.Disconnect();
                Logger.Info("Session active");
                return true;
            }
            catch(ArgumentException e)
            {
                Logger.Info("Session check failure", e);
                Logger.Info("Assuming session is terminated");
                return false;
            }
            catch (SystemException e)
            {
                //Likely the named pipe connection
                Logger.Info("Session check result", e);
                // Any other SystemException is treated as a transport problem and reported as
                // active. Exceptions not derived from SystemException propagate to the caller.
                Logger.Info("Assuming session is still active");
                return true;
            }
        }

        /// <summary>
        /// Terminates the session with the specified identifier
        /// </summary>
        /// <param name="sessionID">The session identifier.</param>
        public void TerminateSession(Guid sessionID)
        {
            // An empty ID returns without contacting the manager.
            if (sessionID == Guid.Empty)
            {
                return;
            }
            Logger.Info("Terminating session");
            var Manager = new Client();
            try
            {
                Manager.Connect(sessionID);
                // Terminate takes no ID here; it ends the session that Connect just attached to.
                Manager.Terminate();
            }
            finally
            {
                Manager.Disconnect();
            }
        }

        /// <summary>
        /// Gets the Managed Product with the specified identifier
        /// </summary>
        /// <param name="sessionID">The session identifier.</param>
        /// <returns></returns>
        public Products.IProduct GetProduct(Guid sessionID)
        {
            SessionContexts sessions;

            var Manager = new Client();
            try
            {
                // Only the enumeration runs under the client. The ID lookup below runs after the
                // client has been disconnected, on the collection returned here.
                Manager.EnumerateSessions(out sessions);
            }
            finally
            {
                Manager.Disconnect();
            }
            var session = sessions.Values.Where(s => s.ID == sessionID)
                .FirstOrDefault();
            // If no session has this ID, the NotNull check fails with the message "No session
            // found".
            Validations.NotNull(session, "No session found", true);
            return session.Properties.ManagedProduct;
        }

        /// <summary>
        /// Stops the local service.
        /// </summary>
        /// <param name="WaitFor">The wait for.</param>
        /// <returns></returns>
        public bool StopLocalService(TimeSpan? WaitFor = null)
        {
            try
            {
                // The default of 30 seconds applies to each wait separately. For example, from
                // StartPending the method may wait up to 30 s for Running and then up to another
                // 30 s for Stopped.
                if (!WaitFor.HasValue)
                    WaitFor = TimeSpan.FromSeconds(30);

                // A missing service counts as stopped, so true is returned. StartLocalService
                // returns false in the same case.
                var results = ServiceController.GetServices().FirstOrDefault(s => s.ServiceName == Name);
                if (results == null)
                {
                    return true;
                }

                // Pending states are first waited out to a settled state before Stop is called.
                // StopPending, Stopped and any other status skip directly to the final wait.
                switch (results.Status)
                {
                    case ServiceControllerStatus.ContinuePending:
                    case ServiceControllerStatus.StartPending:
                        results.WaitForStatus(ServiceControllerStatus.Running, WaitFor.Value);
                        results.Stop();
                        break;
                    case ServiceControllerStatus.PausePending:
                        results.WaitForStatus(ServiceControllerStatus.Paused, WaitFor.Value);
                        results.Stop();
                        break;
                    case ServiceControllerStatus.Running:
                    case ServiceControllerStatus.Paused:
                        results.Stop();
                        break;
                    case ServiceControllerStatus.Stopped:
                    default:
                        break;
                }
                // If the timeout elapses, WaitForStatus throws
                // System.ServiceProcess.TimeoutException. The catch below turns this into a logged
                // warning and a false result.
                results.WaitForStatus(ServiceControllerStatus.Stopped, WaitFor.Value);
                return true;
            }
            catch (Exception e)
            {
                // Every failure is logged with its exception and reported only as false, including
                // access errors and the timeouts above.
                Logger.Warn($"Unable to stop Windows service '{Name}'", e);
            }
            return false;
        }

        /// <summary>
        /// Starts the local service.
        /// </summary>
        /// <param name="WaitFor">The wait for.</param>
        /// <returns></returns>
        public bool StartLocalService(TimeSpan? WaitFor = null)
        {
            try
            {
                if (!WaitFor.HasValue)
                    WaitFor = TimeSpan.FromSeconds(30);

                // A missing service cannot be started, so false is returned.
                var results = ServiceController.GetServices().FirstOrDefault(s => s.ServiceName == Name);
                if (results == null)
                {
                    return false;
                }

                // StopPending waits for Stopped and then starts the service. Paused is continued,
                // and Running needs no command. Unlisted states go straight to the final wait.
                switch (results.Status)
                {
                    case ServiceControllerStatus.StopPending:
                        results.WaitForStatus(ServiceControllerStatus.Stopped, WaitFor.Value);
                        results.Start();
                        break;
                    case ServiceControllerStatus.PausePending:
                        // A pending pause is waited out; the service is then continued.
                        results.WaitForStatus(ServiceControllerStatus.Paused, WaitFor.Value);
                        results.Continue();
                        break;
                    case ServiceControllerStatus.Stopped:
                        results.Start();
                        break;
                    case ServiceControllerStatus.Paused:
                        results.Continue();
                        break;
                    case ServiceControllerStatus.Running:
                    default:
                        break;
                }

                // This is the same per-wait timeout, so from StopPending or PausePending the total
                // wait can reach twice WaitFor.
                results.WaitForStatus(ServiceControllerStatus.Running, WaitFor.Value);
                return true;
            }
            catch (Exception e)
            {
                Logger.Warn($"Unable to start Windows service '{Name}'", e);
            }
            return false;
        }
    }
}
