/*
 * Progress record for one task, stored as a TaskList value and returned by TaskList.ActiveTask.
 * Progress is an int with no range check, and EndingIn is free text.
 */
using System;
using System.Runtime.Serialization;
using Valvabex.Generics;

namespace Valvabex.ProtocolManager.Contracts
{
    [DataContract]
    [KnownType(typeof(ParameterList))]
    public class TaskInfo : INameable
    {
        [DataMember]
        public String Name { get; set; }

        [DataMember]
        public String DisplayName { get; set; }

        [DataMember]
        public int Progress { get; set; }

        [DataMember]
        public String EndingIn { get; set; }

        [DataMember]
        public bool Complete { get; set; }

    }//class
}//namespace
