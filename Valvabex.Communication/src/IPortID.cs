/*
 * Port identity with its kind, and a list of port IDs that can be diffed against a baseline into
 * added and removed entries.
 */
using System.Collections.Generic;

using Valvabex.Generics;

namespace Valvabex.Communication
{
    public interface IPortID : IIdentifiableName
    {
        string ClassName { get; }
    }

    public interface IPortIDList : IList<IPortID>
    {
        void CompareTo(IPortIDList BaseLine, out IPortIDList Added, out IPortIDList Removed);
    }
}
