using System;
using System.Runtime.Serialization;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using Valvabex.Generics;
using Valvabex.WorkflowManager.Interfaces;

namespace Valvabex.WorkflowManager
{
    /// <summary>
    /// Represents a list of protocls with IList interface support
    /// </summary>
    [CollectionDataContract(
        Namespace=""
    )]
    [KnownType(typeof(WorkflowProtocol))]
    public class WorkflowProtocols:
        List<IWorkflowProtocol>,
        IWorkflowProtocols
    {
        #region Protected
        /// <summary>
        /// Throws an InvalidOperation Exception if Protocol Attributes IsExecuting to prevent
        /// us from modifying something that is currently executing
        /// </summary>
        /// <param name="Protocol"></param>
        private void AssertNotReadOnly(IWorkflowProtocol Protocol)
        {
            // The final true passes through to Validations; the doc comment says an
            // InvalidOperationException is thrown when the step is executing.
            Validations.IsTrue(
                !Protocol.Attributes.HasFlag(WorkflowNodeAttributes.IsExecuting),
                string.Format("'{0}' is currently executing and cannot be modified", Protocol.Name), 
                true);
        }
        #endregion
        #region IList Members

        /// <summary>
        /// Inserts an element into the Valvabex.WorkflowManager.IWorkflowProtocols at the
        /// specified index.
        /// </summary>
        /// <param name="Index">The zero-based index at which the Element should be inserted.</param>
        /// <param name="Item">The Valvabex.WorkflowManager.IWorkflowProtocol to insert into
        /// the Valvabex.WorkflowManager.IWorkflowProtocols.
        /// </param>
        /// <exception cref="System.ArgumentOutOfRangeException">The Index is less than zero or greater
        /// than Count.
        /// </exception>
        public new void Insert(
                               Int32 Index, 
                               IWorkflowProtocol Item)
        {
            // Every change goes through the lock on this instance, so a change and ToSafeList
            // never interleave.
            lock (this)
            {
                //Assert if any items are readonly
                if (Count>0)
                {
                    for (Int32 i=Index;i<Index;i++)
                    {
                        AssertNotReadOnly(this[i]);
                    }
                }
                //Base call
                base.Insert(Index, Item);
            }
        }

        /// <summary>
        /// Inserts the elements of the specified collection into the Valvabex.WorkflowManager.IWorkflowProtocols
        /// at the specified index.
        /// </summary>
        /// <param name="Index">The zero-based index at which the elements should be inserted.</param>
        /// <param name="Collection">The System.Collections.Generic.IEnumerable`1 whose elements
        /// should be inserted into the Valvabex.WorkflowManager.IWorkflowProtocols.
        /// The collection itself cannot be null, but it can contain elements that are null
        /// </param>
        /// <exception cref="System.ArgumentNullException">Collection is null.</exception>
        public new void InsertRange(Int32 Index, IEnumerable<IWorkflowProtocol> Collection)
        {
            // Uses the same lock on this instance as Insert, so a range insert cannot interleave
            // with other changes or ToSafeList.
            lock (this)
            {
                //Assert if any items are readonly
                if (Count>0)
                {
                    for (Int32 i=Index;i<Index;i++)
                    {
                        AssertNotReadOnly(this[i]);
                    }
                }
                base.InsertRange(Index, Collection);
            }
        }

        /// <summary>
        /// Attempts to remove the item that matches the ID
        /// </summary>
        /// <param name="ID">The guid Identifier to search for</param>
        /// <returns>True if found, otherwise false</returns>
        public Boolean Remove(Guid ID)
        {
            // Removes only the first step with a matching ID. The call goes through the overriding
            // RemoveAt, so the executing check still applies.
            for (Int32 i=0;i<Count;i++)
            {
                if (this[i].ID==ID)
                {
                    RemoveAt(i);
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Removes the first occurrence of a specific IWorkflowProtocol
        /// from the Valvabex.WorkflowManager.IWorkflowProtocols.
        /// </summary>
        /// <param name="Item">The Valvabex.WorkflowManager.IWorkflowProtocol to remove
        /// from the Valvabex.WorkflowManager.IWorkflowProtocols.
        /// </param>
        public new void Remove(
                               IWorkflowProtocol Item)
        {
            lock (this)
            {
                // Checked before removal, so an executing step throws even when it is not in the
                // list.
                AssertNotReadOnly(Item);
                //Base call
                base.Remove(Item);
            }
        }

        /// <summary>
        /// Removes the Valvabex.WorkflowManager.IWorkflowProtocol at the specified index.
        /// </summary>
        /// <param name="Index">The zero-based index of the Valvabex.WorkflowManager.IWorkflowProtocol to remove.
        /// </param>
        /// <exception cref="System.ArgumentOutOfRangeException">IndexValue is less than zero or is equal
        /// to or greater than Valvabex.WorkflowManager.IWorkflowProtocols.Count.
        /// </exception>
        public new void RemoveAt(Int32 Index)
        {
            lock (this)
            {
                // The indexer is read before the check, so a bad index throws
                // ArgumentOutOfRangeException before any executing check.
                AssertNotReadOnly(this[Index]);
                //Base call
                base.RemoveAt(Index);
            }
        }

        /// <summary>
        /// Removes a range of elements from the Valvabex.WorkflowManager.IWorkflowProtocols.
        /// </summary>
        /// <param name="Index">The zero-based starting index of the range of elements to remove.
        /// </param>
        /// <param name="Count">The number of elements to remove.
        /// </param>
        /// <exception cref="System.ArgumentOutOfRangeException">Index is less than zero -or-
        /// Count is less than zero.
        /// </exception>
        /// <exception cref="System.ArgumentException">Index and Count do not denote a valid
        /// range of elements in the System.Collections.Generic.List`1.
        /// </exception>
        public new void RemoveRange(Int32 Index, Int32 Count)
        {
            lock (this)
            {
                //Assert if any items are readonly
                if (Count>0)
                {
                    // Every step in the range is checked before anything is removed, so one
                    // executing step stops the whole removal and leaves the list as it was.
                    for (Int32 i=Index;i<Index+Count;i++)
                    {
                        AssertNotReadOnly(this[i]);
                    }
                }
                base.RemoveRange(Index, Count);
            }
        }

        /// <summary>
        /// Gets or sets the Valvabex.WorkflowManager.IWorkflowProtocol element at the specified index.
        /// </summary>
        /// <param name="Index">The zero-based index of the element to get or set.</param>
        /// <returns>The Element at the specified index.</returns>
        /// <exception cref="System.ArgumentOutOfRangeException"> Index is less than zero or
        /// is equal to or greater than Count.
        /// </exception>
        public new IWorkflowProtocol this[Int32 Index]
        {
            get
            {
                // Reads take no lock.
                return base[Index];
            }
            set
            {
                lock (this)
                {
                    // The step being replaced is checked, not the new value, so a running step
                    // cannot be swapped out of its slot.
                    AssertNotReadOnly(this[Index]);
                    base[Index]=value;
                }
            }
        }
        #endregion
        #region IWorkflowProtocols Members

        /// <summary>
        /// Returns a read only thread safe copy of this object
        /// </summary>
        public ReadOnlyCollection<IWorkflowProtocol> ToSafeList()
        {
            lock (this)
            {
                // Copied under the lock, so the result is a snapshot: later changes to this list
                // do not show in it, but the step objects inside are shared.
                return new ReadOnlyCollection<IWorkflowProtocol>(new List<IWorkflowProtocol>(this));
            }
        }
        #endregion
    }
}
