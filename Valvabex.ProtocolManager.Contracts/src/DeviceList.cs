/*
 * A serializable list of devices with lookup by ID or by name, replace-by-name and remove-by-ID,
 * each done under a lock on the list itself. Update and RemoveByID call Find while already holding
 * that lock, which works because the lock is reentrant.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using Valvabex.Communication;
using Valvabex.Generics;

namespace Valvabex.ProtocolManager.Contracts
{
    [CollectionDataContract(Namespace = "")]
    public class DeviceList : List<Device>
    {
        public Device Find(Guid DeviceID)
        {
            lock (this)
            {
                foreach (var d in this)
                {
                    if (d.ID == DeviceID)
                        return d;
                }

                return null;
            }
        }//method 

        public Device Find(String DeviceName)
        {
            lock (this)
            {
                foreach (var d in this)
                {
                    // Names are compared with ordinal, case-sensitive string equality, and the
                    // first match wins.
                    if (d.Name == DeviceName)
                        return d;
                }

                return null;
            }
        }//method 

        public void Update(Device ToAdd)
        {
            lock (this)
            {
                // Replacement goes by name, not ID: with [A, B, C], Update(B2), where B2 has B's
                // name, gives [A, C, B2], so the new entry lands last.
                var Present = this.Find(ToAdd.Name);
                if (Present != null)
                    this.Remove(Present);
                this.Add(ToAdd);
            }
        }//method

        public void RemoveByID(Guid ToRemoveID)
        {
            lock (this)
            {
                var ToRemove = this.Find(ToRemoveID);
                if (ToRemove == null)
                    return;
                this.Remove(ToRemove); 
            }
        }//method

    }//class 
}
