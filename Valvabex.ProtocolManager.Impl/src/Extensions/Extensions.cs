/*
 * Extension helpers for the protocol manager. They cover auditing that logs failures instead of
 * throwing, turning template products into devices and merging their runtime properties, and
 * setting product attributes in storage. They also look up a protocol referenced by a product, run
 * a protocol synchronously through a client with retried connects, and wait out a session's
 * termination interval. The storage-backed helpers create a client from ClientFactory using the
 * product's class name and disconnect it in a finally block. Both ExecuteSync overloads connect,
 * execute, retrieve the result and merge its returned parameters into the caller's runtime
 * properties before cleaning up.
 */
using Valvabex.Generics;
using Valvabex.Generics.Business;
using Valvabex.Generics.Extensions;
using Valvabex.Protocols;
using Valvabex.ProtocolManager.Contracts;
using Valvabex.StorageManager.Contracts;
using Valvabex.Generics.Services;
using Valvabex.Products;
using Valvabex.Results;
using Valvabex.Security;
using log4net;

namespace Valvabex.ProtocolManager.Impl.Extensions
{
    using Valvabex.Metadata;
    using Protocol = Valvabex.Protocols.Protocol;
    using Product = Valvabex.Products.Product;
    using Result = Valvabex.Results.Result;
    using Valvabex.Sessions;
    using System;
    using System.Collections.Generic;
    using System.Threading;

    internal static class AuditExtensions
    {
        internal static ILog Logger = Log.Initialize();
        /// <summary>
        /// Calls the manager's Auditor only when Auditable is true. Any exception from auditing is
        /// logged as a warning and swallowed, so a failed audit does not abort the operation being
        /// audited.
        /// </summary>
        internal static void AuditThis(this ProtocolManagerImpl ToExtend, bool Auditable, AuditItemOperationResult AuditResult, Identity AuditIdentity, string AuditMessage = null)
        {
            if (Auditable)
            {
                try
                {
                    ToExtend.Auditor.Audit(AuditResult, AuditIdentity, AuditMessage);
                }
                catch (Exception X)
                {
                    Logger.Warn(X);
                }
            }
        }
    }
    internal static class ProductExtensions
    {
        internal static ILog Logger = Log.Initialize();

        /// <summary>
        /// Requires the Template flag, copies the template through ObjectExtensions.Clone, and
        /// fills in the copy's ID, name and runtime alias from the SerialNumber, InstrumentName and
        /// FWID properties. The ID is built by GuidFactory.FromString from the serial number string
        /// and the IProduct type.
        /// </summary>
        public static IProduct Clone(this IProduct Template, ProductRuntimeProperties deviceProperties)
        {
            Validations.IsTrue(Template.Attributes.HasFlag(ProductAttributes.Template), "Invalid Template");

            Product newDevice = ObjectExtensions.Clone<Product>(Template);
            newDevice.ID = GuidFactory.FromString(typeof(IProduct), deviceProperties["SerialNumber"].AsString);
            newDevice.Name = deviceProperties["InstrumentName"].AsString;
            // Clears only the Template bit, so the copy keeps the template's other attributes and
            // is no longer treated as a template.
            newDevice.Attributes &= ~ProductAttributes.Template;
            newDevice.RuntimeProperties.RuntimeAlias = deviceProperties["FWID"].AsString;

            return newDevice;
        }
        /// <summary>
        /// Copies each incoming parameter into the product's runtime properties, except
        /// SIDPayloads. That one is a list whose entries hold byte arrays, and each array is
        /// deserialized as a ParameterList and merged in.
        /// </summary>
        public static void Relocate(this IProduct HostProduct, IParameters Properties)
        {
            foreach (IParameter parameter in Properties.Values)
            {
                if (parameter.Name == "SIDPayloads")
                {
                    foreach (var sid in parameter.AsParameterList)
                    {
                        byte[] payload = sid.Value.AsTypeOf<byte[]>();
                        try
                        {
                            ParameterList parametersList = Serialization.FromByteArray<ParameterList>(payload);
                            HostProduct.RuntimeProperties.Merge(parametersList, null, true);
                        }
                        catch
                        {
                            HostProduct.RuntimeProperties.AddOrReplace(new Parameter() { Name = "SID." + sid.Key, Value = payload });
                        }
                    }
                }
                else
                {
                    HostProduct.RuntimeProperties.AddOrReplace(parameter);
                }
            }
        }
        /// <summary>
        /// Adds or removes one attribute on the stored copy of the product. Disabled or Volatile
        /// products, and a missing storage client, make this return without doing anything.
        /// </summary>
        public static void Claim(this IProduct HostProduct, ProductAttributes Attribute, bool Set = true)
        {
            if (HostProduct.Attributes.HasFlag(ProductAttributes.Disabled) || HostProduct.Attributes.HasFlag(ProductAttributes.Volatile)) return;

            Valvabex.StorageManager.Client client = Valvabex.Generics.Services.ClientFactory<Valvabex.StorageManager.Client>.Create(HostProduct.ClassName);
            if (null == client) return;

            try
            {
                Logger.DebugFormat("{0} '{1}' with '{2}'", (Set ? "Setting" : "Clearing"), HostProduct.Name, Attribute);

                StoredItem toClaim;
                // The stored item is retrieved first to confirm that the product exists in storage
                // as a Product and to obtain its ParentID for the store call below.
                client.Retrieve(HostProduct.ID, out toClaim);
                Validations.NotNull(toClaim.As<Product>(), "HostProduct");
                HostProduct.RuntimeProperties.Compact();

                (HostProduct as Product).Attributes = HostProduct.Attributes.Toggle(Attribute, Set);
                Logger.DebugFormat("'{0}' is attributed with '{1}'", HostProduct.Name, HostProduct.Attributes);
                // Re-stored under the retrieved ParentID so the product keeps its place in the
                // storage hierarchy. The in-memory product's attribute change (which needs a
                // concrete Product) is what gets saved.
                client.Store(new StoredItem(HostProduct, toClaim.ParentID, StoredItemAttributes.None));
            }
            finally
            {
                client.Disconnect();
            }
        }
        /// <summary>
        /// Treats a product with no runtime properties or no SerialNumber entry as valid. Only a
        /// trimmed value exactly equal to "None" is invalid: " None " gives false, while "none"
        /// gives true because the comparison is case-sensitive.
        /// </summary>
        public static bool IsSerialNumberValid(this IProduct HostProduct)
        {
            if (null == HostProduct.RuntimeProperties) return true;

            IParameter sn;
            if (!HostProduct.RuntimeProperties.TryGetValue("SerialNumber", out sn)) return true;

            return sn.AsString.Trim() != "None";
        }
        /// <summary>
        /// Returns null when the property is missing or retrieval fails.
        /// </summary>
        public static Protocol TryRetrieveProtocolByDefaultPropertyName(this IProduct HostProduct, string DefaultPropertyName)
        {
            IParameter p;
            if (HostProduct.DefaultProperties.TryGetValue(DefaultPropertyName, out p))
            {
                // The default property holds the protocol's ID as a Guid. Any exception from the
                // client or from the conversion is logged as a warning, and the method then falls
                // through to return null.
                Guid protocolID = p.AsValueTypeOf<Guid>();
                Logger.DebugFormat("Retrieving protocol ID '{0}'", protocolID);
                var pc = Valvabex.Generics.Services.ClientFactory<Valvabex.StorageManager.Client>.Create(HostProduct.ClassName);
                try
                {
                    StoredItem si;
                    pc.Retrieve(protocolID, out si);
                    return si.As<Protocol>();
                }
                catch (Exception X)
                {
                    Logger.Warn("Protocol not found", X);
                }
                finally
                {
                    if (pc != null) pc.Disconnect();
                }
            }
            else
            {
                return null;
            }

            return null;
        }

    }
    internal static class ProtocolExtensions
    {
        /// <summary>
        /// Marks the protocol synchronous and connects the client to an existing session. Connects
        /// are retried only on OperationCanceledException, up to RetryCountForCancelled attempts
        /// with a one-second pause, and any other exception propagates. It then executes, retrieves
        /// the result and merges its returned parameters. It returns false only when no client can
        /// be created.
        /// </summary>
        public static bool ExecuteSync(this Protocol ToExecute, ISession Session, ProductRuntimeProperties RuntimeProperties, int RetryCountForCancelled = 3)
        {
            ToExecute.Attributes |= ProtocolAttributes.IsSynchronous;

            Client pc = Valvabex.Generics.Services.ClientFactory<Client>.Create();
            if (null == pc) return false;

            Guid taskID = Guid.Empty;
            try
            {
                int attempts = 0;
                List<Exception> last = new List<Exception>();
                while (attempts < RetryCountForCancelled)
                {
                    try
                    {
                        pc.Connect(Session.ID);
                        // Clearing on success means the collected cancellations are reported only
                        // when no attempt connected. With the default of 3, two cancellations
                        // followed by a success leave no error messages.
                        last.Clear();
                        break;
                    }
                    catch (OperationCanceledException X)
                    {
                        pc.Disconnect();
                        last.Add(X);
                        if (attempts < RetryCountForCancelled)
                        {
                            Thread.Sleep(TimeSpan.FromSeconds(1));
                        }
                    }
                    finally
                    {
                        attempts++;
                    }
                }

                // Execution goes ahead after the loop even when every attempt was cancelled. In
                // that case the cancellation exceptions are added to RuntimeProperties as error
                // messages below.
                pc.Execute(ToExecute, out taskID);

                // An empty task ID means there is no result to fetch. The method returns true, and
                // the finally block then skips Remove.
                if (Guid.Empty == taskID) return true;

                Result result;

                pc.Retrieve(taskID, out result);

                RuntimeProperties.Merge(result.Metadata.Execution.ReturnedParameters, null, true);
                if (last.Count > 0)
                    RuntimeProperties.AddErrorMessages(last);

                return true;
            }
            finally
            {
                // Cleanup failures are swallowed, so they cannot replace the method's return value
                // or an exception already in flight.
                try { if (Guid.Empty != taskID) pc.Remove(taskID); }
                catch { }
                try { pc.Disconnect(); }
                catch { }
            }
        }
        /// <summary>
        /// Opens a new session for the product by passing it as ManagedProduct, rather than joining
        /// an existing session. Cancelled connects call Terminate, pause half a second and retry up
        /// to RetryCountForCancelled times, recording each innermost exception message as a string.
        /// The client is terminated and disconnected when the method exits.
        /// </summary>
        public static bool ExecuteSync(this Protocol ToExecute, IProduct ToExecuteFor, ProductRuntimeProperties RuntimeProperties, int RetryCountForCancelled = 3)
        {
            ToExecute.Attributes |= ProtocolAttributes.IsSynchronous;

            Client pc = Valvabex.Generics.Services.ClientFactory<Client>.Create();
            if (null == pc) return false;

            Guid sessionID;
            SessionProperties sp = new SessionProperties() { ManagedProduct = ToExecuteFor };
            SessionStatus ss = default(SessionStatus);

            try
            {
                sessionID = Guid.Empty;

                int attempts = 0;
                List<string> last = new List<string>();
                while (sessionID == Guid.Empty && attempts < RetryCountForCancelled)
                {
                    try
                    {
                        pc.Connect(sp, out sessionID, out ss);
                        last.Clear();
                        break;
                    }
                    catch (OperationCanceledException X)
                    {
                        pc.Terminate();

                        sessionID = Guid.Empty;
                        last.Add(X.GetInnerMostMessage());
                        Thread.Sleep(TimeSpan.FromSeconds(0.5));
                    }
                    finally
                    {
                        attempts++;
                    }
                }

                Guid taskID = Guid.Empty;
                pc.Execute(ToExecute, out taskID);

                Result result;

                pc.Retrieve(taskID, out result);

                RuntimeProperties.Merge(result.Metadata.Execution.ReturnedParameters, null, true);
                if (last.Count > 0) RuntimeProperties.AddErrorMessages(last);

                return true;
            }
            finally
            {
                pc.Terminate();
                pc.Disconnect();
            }
        }
    }
    internal static class SessionExtensions
    {
        /// <summary>
        /// Sleeps for the given interval unless the session is Persistent, in which case it returns
        /// at once. Exceptions are logged as warnings and not rethrown.
        /// </summary>
        public static void WaitTerminationInterval(this SessionAttributes SessionAttr, System.TimeSpan ToWait)
        {
            try
            {
                if (SessionAttr.HasFlag(SessionAttributes.Persistent)) return;
                System.Threading.Thread.Sleep(ToWait);
            }
            catch (Exception X) { Valvabex.Generics.Log.Initialize().Warn(X.Message); }
        }
        /// <summary>
        /// Delegates to the attribute overload using the session's current attributes.
        /// </summary>
        public static void WaitTerminationInterval(this ISession Session, System.TimeSpan ToWait)
        {
            try
            {
                Session.Attributes.WaitTerminationInterval(ToWait);
            }
            catch (Exception X) { Valvabex.Generics.Log.Initialize().Warn(X.Message); }
        }
        /// <summary>
        /// An empty session ID skips the wait. Otherwise the session is looked up by ID and the
        /// interval comes from the config's TerminationIntervalMSec, in milliseconds: 2000 waits
        /// two seconds. A missing session or config entry is logged rather than thrown.
        /// </summary>
        public static void WaitTerminationInterval(this SessionManager SessionMgr, Guid SessionID, ProtocolManagerConfig Config)
        {
            try
            {
                if (Guid.Empty == SessionID) return;
                SessionMgr[SessionID].WaitTerminationInterval(System.TimeSpan.FromMilliseconds(Config["TerminationIntervalMSec"].AsInt));
            }
            catch (Exception X) { Valvabex.Generics.Log.Initialize().Warn(X.Message); }
        }
    }

}
