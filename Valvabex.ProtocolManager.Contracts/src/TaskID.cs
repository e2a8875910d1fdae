/*
 * Task key for TaskList, with IsActive marking the active task; with no Equals override, two
 * TaskIDs with equal IDs are still distinct keys.
 */
using System;
using System.Runtime.Serialization;
using Valvabex.Generics;

namespace Valvabex.ProtocolManager.Contracts
{
    [DataContract]
    public class TaskID : IIdentifiableName
    {
        [DataMember]
        public Guid ID { get; set; }

        [DataMember]
        public String Name { get; set; }

        [DataMember]
        public bool IsActive { get; set; }

    }//class 
}//namespace
