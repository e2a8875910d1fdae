/*
 * Base class for installing a set of stored items into storage, grouped into one package per
 * volume, and for removing them again. Each package starts with a key item named after the setup.
 * Uninstall finds the members as the items whose parent is that key, removes them, and then
 * removes the key. Subclasses supply ID and TypeID, and OnSetup is raised for each item installed
 * or removed. A Client is cached and replaced by GetActiveClient only when the wanted volume name
 * changes.
 */
using Valvabex.Generics;
using Valvabex.Generics.Services;
using Valvabex.Metadata;
using Valvabex.Security;
using Valvabex.StorageManager.Contracts;
using log4net;
using System;
using System.Collections.Generic;
using System.Security;

namespace Valvabex.StorageManager
{
    public abstract class StorageSetup : IIdentifiableName
    {
        #region DELEGATES
        public delegate void SetupEventHandler(IIdentifiableName Item);
        #endregion

        #region EVENTS
        public event SetupEventHandler OnSetup;
        #endregion

        /// <summary>
        /// A setup with this name keeps its package under the empty volume name, which Install
        /// treats as the base volume.
        /// </summary>
        private const string DEFName = "Default";
        #region ATTRIBUTES
        /// <summary>
        /// ID and TypeID are read by the base constructor before a derived constructor body runs,
        /// so they must not depend on state set there.
        /// </summary>
        public abstract Guid ID { get; }
        public abstract Type TypeID { get; }
        #endregion
        #region DATA
        protected IParameters SetupParameters;

        protected Valvabex.StorageManager.Client Client;
        private Dictionary<string, Package> m_InstallablesByVolumeName = new Dictionary<string, Package>();

        /// <summary>
        /// A lookup miss adds a new empty package, so merely reading a volume's package makes
        /// Install visit that volume.
        /// </summary>
        protected Package GetPackage(string ForVolumeName)
        {
            Package package;
            if (!m_InstallablesByVolumeName.TryGetValue(ForVolumeName, out package))
            {
                package = new Package();
                m_InstallablesByVolumeName.Add(ForVolumeName, package);
            }
            return package;
        }
        protected void SetPackage(string ForVolumeName, Package ToSet)
        {
            if (m_InstallablesByVolumeName.ContainsKey(ForVolumeName))
            {
                m_InstallablesByVolumeName[ForVolumeName] = ToSet;
            }
            else
            {
                m_InstallablesByVolumeName.Add(ForVolumeName, ToSet);
            }
        }

        protected StoredItem InstallablesKey;
        protected ILog Logger = Valvabex.Generics.Log.Initialize();
        #endregion
        protected virtual void AssertLocalAdministrator()
        {
            if (!SecurityUtils.IsLocalAdministrator(new Identity()))
            {
                throw new SecurityException("This operation requires Administrator privileges");
            }
        }
        
        #region CONSTRUCTORS
        public StorageSetup(IParameters Parameters, StoredItemList Items = null, string Name = DEFName)
        {
            SetupParameters = Parameters;
            this.Name = Name;
            // The key item's StoredID is named after the setup plus .Setup and carries the
            // subclass's ID, typed by TypeID.
            InstallablesKey = new StoredItem(new StoredID(Name + ".Setup") { ID = ID }, TypeID);
            Installables = new Package(this.InstallablesKey);
            Installables.Items = new StoredItemList();
            // The key item is the package's first member, so it is imported along with the items.
            Installables.Items.Add(InstallablesKey);

            if (Items != null)
            {
                foreach (StoredItem item in Items.Values)
                {
                    Installables.Add(item);
                }
            }
        }
        #endregion
        #region SETUP INTERFACE IMPLEMENTATION
        public virtual Package Installables
        {
            get
            {
                // For example, Name Default maps to the key "" and Name Reports maps to the key
                // Reports.
                return GetPackage(this.Name == DEFName ? string.Empty : this.Name);
            }
            set
            {
                SetPackage(this.Name == DEFName ? string.Empty : this.Name, value);
            }
        }
        /// <summary>
        /// The cached client is reused only when its VolumeName equals the requested one, null
        /// included; otherwise a new one is created through ClientFactory.
        /// </summary>
        protected virtual Valvabex.StorageManager.Client GetActiveClient(string VolumeName = null)
        {
            if (this.Client == null)
            {
                this.Client = ClientFactory<Valvabex.StorageManager.Client>.Create(VolumeName, 1000);
            }
            if (this.Client.VolumeName != VolumeName)
            {
                this.Client = ClientFactory<Valvabex.StorageManager.Client>.Create(VolumeName, 3000);
            }
            return this.Client;
        }
        public virtual void Install(bool ForceReinstall = false, IdentifiableList IDList = null)
        {
            Logger.InfoFormat("Attempting to install '{0}' // '{1}'", Name, ID);
            // The empty-package check comes before the administrator check, so a setup with
            // nothing to install needs no elevated rights.
            if ((Installables == null) ||
                (Installables.Items == null) ||
                (Installables.Items.Count == 0))
            {
                Logger.DebugFormat("Nothing to install, aborting.");
                return;
            }

            AssertLocalAdministrator();

            // IsInstalled queries through a client with no volume name; ForceReinstall skips this
            // check.
            if (IsInstalled && !ForceReinstall)
            {
                Logger.DebugFormat("'{0}' is already installed, aborting.", Name);
                return;
            }

            if (IDList != null)
            {
                // The caller's list receives the key's ID before import and is then passed to
                // every ImportPackage call.
                IDList.Add(InstallablesKey.ID);
            }

            foreach (KeyValuePair<string, Package> keyValue in m_InstallablesByVolumeName)
            {
                string volumeName = keyValue.Key;
                Logger.DebugFormat("Installing for volume '{0}'", string.IsNullOrWhiteSpace(volumeName) ? "Base" : volumeName);
                if (!string.IsNullOrWhiteSpace(volumeName))
                {
                    // A named volume is registered before import. The client set on the last line
                    // is reused by GetActiveClient because the volume names match; the clients done
                    // with are closed, since each holds one of the service's sessions until then.
                    ClientVolume volumeClient = new ClientVolume();
                    volumeClient.RegisterVolume(new StorageVolumeParameters(volumeName));
                    volumeClient.Disconnect();
                    this.Client?.Disconnect();
                    this.Client = new Valvabex.StorageManager.Client(volumeName);
                }
                
                foreach (Guid installedID in GetActiveClient(volumeName).ImportPackage(GetPackage(volumeName), IDList))
                {
                    // Items are looked up in the package of the volume being processed.
                    IStoredItem installedItem = keyValue.Value.Items[installedID];
                    Logger.DebugFormat("{0} '{1}', {2} installed", installedItem.TypeName, installedItem.Name, installedItem.ID);
                    if (OnSetup != null)
                    {
                        OnSetup(installedItem);
                    }
                }
            }

            Logger.InfoFormat("'{0}' installation complete.", Name);
        }
        public virtual void Uninstall(string VolumeName = null)
        {
            Logger.InfoFormat("Attempting to uninstall '{0}'", Name);
            StoredIDList enumeratedIDs;

            IdentifiableList enumerationTypeIDs = new IdentifiableList();
            enumerationTypeIDs.Add(StoredItem.GetTypeID(TypeID));

            // Only items of the key's type are enumerated; if the key is not among them, nothing
            // is removed.
            GetActiveClient(VolumeName).Enumerate(new EnumerationCriteria() { TypeIDs = enumerationTypeIDs }, out enumeratedIDs);
            if (!enumeratedIDs.ContainsKey(InstallablesKey.ID))
            {
                Logger.Debug("Nothing to uninstall, aborting.");
                return;
            }
            StoredItem installablesItem;
            // The key item is fetched before removal so it can be passed to OnSetup at the end.
            GetActiveClient(VolumeName).Retrieve(InstallablesKey.ID, out installablesItem);

            StoredIDList enumeratedMembers;
            IdentifiableList enumerationMemberParents = new IdentifiableList();
            enumerationMemberParents.Add(InstallablesKey.ID);
            GetActiveClient(VolumeName).Enumerate(new EnumerationCriteria() { ParentIDs = enumerationMemberParents }, out enumeratedMembers);
            foreach (StoredID storedMember in enumeratedMembers.Values)
            {
                if (OnSetup != null)
                {
                    OnSetup(storedMember);
                }
            }
            // Skipped when there are no members, because Client.RemoveBatch rejects an empty list.
            if (enumeratedMembers.Count > 0)
            {
                GetActiveClient(VolumeName).RemoveBatch(enumeratedMembers);
            }

            if (OnSetup != null)
            {
                OnSetup(installablesItem);
            }

            // The key is removed last, after its members.
            GetActiveClient(VolumeName).Remove(InstallablesKey.ID);
            Logger.InfoFormat("'{0}' uninstallation complete.", Name);
        }
        public virtual bool IsInstalled
        {
            get
            {
                StoredIDList installedItems;
                // Looks for ID among the items of TypeID, on the client with no volume name.
                GetActiveClient().Enumerate(new EnumerationCriteria(Guid.Empty, StoredItem.GetTypeID(TypeID)), out installedItems);
                return installedItems.ContainsKey(ID);
            }
        }
        public virtual string Name { get; protected set; }
        #endregion
    }
}
