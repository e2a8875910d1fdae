/*
 * Maps task identifiers to task data; KnownType lets TaskID keys and TaskInfo values cross the
 * wire behind their interface types.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;
using Valvabex.Generics;

namespace Valvabex.ProtocolManager.Contracts
{
    [CollectionDataContract]
    [KnownType(typeof(TaskInfo))]
    [KnownType(typeof(TaskID))]
    public class TaskList : Dictionary<IIdentifiable, INameable>, IIdentifiableNames
    {
        public void Add(IIdentifiableName Item, INameable TaskData)
        {
            base.Add(Item, TaskData);
        }//method 

        public TaskInfo ActiveTask
        {
            get 
            { 
                foreach(var t in this)
                {
                    // The first active TaskID key wins, in unspecified dictionary order; a value
                    // that is not a TaskInfo yields null.
                    if(t.Key is TaskID && ( t.Key as TaskID ).IsActive == true )
                        return t.Value as TaskInfo ;
                }
                return null;
            }
        }//property 

    }//class
}//namespace
