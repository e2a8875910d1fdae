/*
 * Defines a string-keyed dictionary of parameters that can validate itself. It can add, replace or
 * modify entries, merge another list under an optional name prefix, copy another list, compact
 * itself and compute a signature over some or all keys.
 */
using System.Collections.Generic;

namespace Valvabex.Generics
{
    public interface IParameters
        : IDictionary<string, IParameter>, IValidate
    {
        bool Contains (IParameter ToCheck);

        void Add(IParameter ToAdd);

        void AddAsParameter (string Name, object Value);

        void AddOrReplace(IParameter ToAdd);

        void Modify(string Name, object Value);

        void Merge(IParameters ToMerge, string Prefix = null, bool OverwriteExisting = true, bool OverwriteExistingInSubLists = false, bool MergeOnlyIdenticalTypes = false);

        void Copy(IParameters ToCopy);

        uint GetSignature(string[] Keys = null);

        void Compact();
    }
}
