/*
 * Contracts for work run with a context: ITask holds active and complete flags, a waitable
 * completion event and a captured error; ITasks is a task that also holds and enumerates other
 * tasks.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Threading;
using Valvabex.Metadata;

namespace Valvabex.Generics.Threading
{
    public interface ITask : IIdentifiableName,IFlowControl
    {
        void Procedure(object Context);

        bool IsActive { get; set; }
        bool IsComplete { get; set; }

        ManualResetEvent OnComplete { get; }
        Exception Error { get; set; }

    }

    public interface ITasks : IEnumerable,ITask
    {
        void Add(ITask ToQueue);
        void Clear();
        void Remove(ITask ToRemove);

        int Count { get; }
    }
}
