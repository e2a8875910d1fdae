/*
 * Segment list whose removal and replacement methods take the list lock and first check that the
 * affected segment is not executing. ToSafeList copies the list under the same lock. These members
 * hide List<T> members with new, so calls made through a List<IWorkflowSegment> reference run the
 * base versions without the lock or the check.
 */
namespace Valvabex.WorkflowManager
{
    using Interfaces;
    using Generics;
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.Runtime.Serialization;

    [CollectionDataContract(Namespace = "")]
    [KnownType(typeof(WorkflowSegment))]

    public class WorkflowSegments : List<IWorkflowSegment>, IWorkflowSegments
    {
        private void AssertNotReadOnly(IWorkflowSegment Segment)
        {
            // Passes to Validations.IsTrue the condition that the segment is not executing, with a
            // message naming the segment.
            Validations.IsTrue(!Segment.Attributes.HasFlag(WorkflowNodeAttributes.IsExecuting),
                String.Format("'{0}' is currently executing and cannot be modified", Segment.Name), true);

        }

        public new void Insert(int Index, IWorkflowSegment Item)
        {
            lock (this)
            {
                if (Count > 0)
                {
                    for (int i = Index; i < Index; i++)
                    {
                        AssertNotReadOnly(this[i]);
                    }
                }

                //Add
                base.Insert(Index, Item);
            }
        }

        public new void InsertRange(int Index, IEnumerable<IWorkflowSegment> Collection)
        {
            lock (this)
            {
                if (Count > 0)
                {
                    for (int i = Index; i < Index; i++)
                    {
                        AssertNotReadOnly(this[i]);
                    }
                }

                //Add
                base.InsertRange(Index, Collection);
            }
        }

        /// <summary>
        /// This goes through the RemoveAt below, so the executing check still applies, and the
        /// search is done under the lock.
        /// </summary>
        public new bool Remove(Guid ID)
        {
            lock (this)
            {
                // Removes only the first segment with a matching ID, and returns false when none
                // matches, including on an empty list. Monitor locks are re-entrant, so RemoveAt
                // taking the same lock again does not block.
                for (int i = 0; i < Count; i++)
                {
                    if (this[i].ID == ID)
                    {
                        this.RemoveAt(i);
                        return true;
                    }
                }
            }

            return false;
        }

        public new void Remove(IWorkflowSegment Item)
        {
            lock (this)
            {
                // Checks the given segment even if it is not in the list. In that case base.Remove
                // changes nothing and its result is discarded.
                AssertNotReadOnly(Item);
                base.Remove(Item);
            }
        }

        public new void RemoveAt(int Index)
        {
            lock (this)
            {
                // Reading this[Index] first means an out-of-range Index throws before anything is
                // removed.
                AssertNotReadOnly(this[Index]);
                base.RemoveAt(Index);
            }
        }

        public new void RemoveRange(int Index, int Count)
        {
            lock (this)
            {
                // Count here is the parameter, not the list's Count. Every segment in the range is
                // checked before base.RemoveRange runs; for example, Index 2 with Count 3 checks
                // positions 2, 3 and 4.
                for (int i = Index; i < Index + Count; i++)
                {
                    AssertNotReadOnly(this[i]);
                }
                base.RemoveRange(Index, Count);
            }
        }

        public new IWorkflowSegment this[int Index]
        {
            get
            {
                // The getter takes no lock.
                return base[Index];
            }

            set
            {
                lock (this)
                {
                    // Checks the segment being replaced, not the incoming value.
                    AssertNotReadOnly(this[Index]);
                    base[Index] = value;
                }
            }
        }

        public ReadOnlyCollection<IWorkflowSegment> ToSafeList()
        {
            // The copy is made under the lock, so callers such as WorkflowRecipe.Duration can
            // enumerate it while other threads add or remove segments.
            lock (this) return new ReadOnlyCollection<IWorkflowSegment>(new List<IWorkflowSegment>(this));
        }
    }
}
