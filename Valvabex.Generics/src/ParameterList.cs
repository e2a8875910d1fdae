using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using Valvabex.Generics.Attributes;

namespace Valvabex.Generics
{
    /// <summary>
    /// Parameters keyed by name. Derived lists declare the keys they require with [Contains];
    /// Validate checks that every key not marked Optional is present.
    /// </summary>
    [Serializable]
    [CollectionDataContract(Namespace = "")]
    [KnownType(typeof(Parameter))]
    public class ParameterList : Dictionary<string, IParameter>, IParameters
    {
        public ParameterList() { }

        protected ParameterList(SerializationInfo Info, StreamingContext Context) : base(Info, Context) { }

        public bool Contains(IParameter ToCheck)
        {
            return ToCheck != null && ContainsKey(ToCheck.Name);
        }

        /// <summary>Adds under the parameter's name; a name already present throws.</summary>
        public void Add(IParameter ToAdd)
        {
            Add(Validations.NotNull(ToAdd, "ToAdd").Name, ToAdd);
        }

        public void AddAsParameter(string Name, object Value)
        {
            AddOrReplace(new Parameter() { Name = Name, Value = Value });
        }

        public void AddOrReplace(IParameter ToAdd)
        {
            this[Validations.NotNull(ToAdd, "ToAdd").Name] = ToAdd;
        }

        /// <summary>Sets the value of the named parameter, adding it when missing.</summary>
        public void Modify(string Name, object Value)
        {
            IParameter Existing;
            if (TryGetValue(Name, out Existing))
                Existing.Value = Value;
            else
                AddAsParameter(Name, Value);
        }

        void IParameters.Merge(IParameters ToMerge, string Prefix, bool OverwriteExisting, bool OverwriteExistingInSubLists, bool MergeOnlyIdenticalTypes)
        {
            Merge(ToMerge, Prefix, OverwriteExisting, OverwriteExistingInSubLists, MergeOnlyIdenticalTypes);
        }

        /// <summary>
        /// Adds the given parameters (names prefixed by Prefix). insertBeginning places the merged
        /// names before those already held; donotReport leaves out the debug log of merged names.
        /// </summary>
        public void Merge(IParameters ToMerge, string Prefix = null, bool OverwriteExisting = true, bool OverwriteExistingInSubLists = false, bool MergeOnlyIdenticalTypes = false, bool insertBeginning = false, bool donotReport = false)
        {
            if (ToMerge == null) return;
            if (!donotReport)
                Log.Initialize().DebugFormat("Merging [{0}] into {1}", string.Join(", ", ToMerge.Keys), GetType().Name);

            foreach (var P in ToMerge.ToList())
            {
                var Key = Prefix + P.Key;
                IParameter Existing;
                if (TryGetValue(Key, out Existing) && Existing != null && P.Value != null)
                {
                    // Sub-lists on both sides are merged into each other rather than replaced.
                    var ExistingList = Existing.Value as IParameters;
                    var MergedList = P.Value.Value as IParameters;
                    if (ExistingList != null && MergedList != null)
                    {
                        ExistingList.Merge(MergedList, null, OverwriteExistingInSubLists, OverwriteExistingInSubLists, MergeOnlyIdenticalTypes);
                        continue;
                    }
                    if (!OverwriteExisting) continue;
                    if (MergeOnlyIdenticalTypes && Existing.Value != null && P.Value.Value != null && Existing.Value.GetType() != P.Value.Value.GetType())
                        continue;
                }
                this[Key] = Key == P.Key && P.Value != null ? (IParameter)P.Value.Clone() :
                    new Parameter() { Name = Key, Value = P.Value == null ? null : P.Value.Value, Attributes = P.Value == null ? ParameterAttributes.Default : P.Value.Attributes };
            }

            if (insertBeginning)
            {
                var Merged = ToMerge.Keys.Select(K => Prefix + K).ToList();
                var Ordered = Merged.Select(K => new KeyValuePair<string, IParameter>(K, this[K]))
                    .Concat(this.Where(P => !Merged.Contains(P.Key))).ToList();
                Clear();
                foreach (var P in Ordered)
                    base.Add(P.Key, P.Value);
            }
        }

        /// <summary>
        /// Adds copies of the given list's parameters, replacing those of the same name; the list
        /// may be this one (a shared container is then left as it is).
        /// </summary>
        public void Copy(IParameters ToCopy)
        {
            if (ToCopy == null) return;
            foreach (var P in ToCopy.ToList())
                this[P.Key] = P.Value == null ? null : (IParameter)P.Value.Clone();
        }

        /// <summary>
        /// CRC32 of "name=value" of the given keys in their order, or of every key in ordinal order
        /// when none are given; a missing key counts with an empty value.
        /// </summary>
        public uint GetSignature(string[] Keys = null)
        {
            var Names = Keys ?? this.Keys.OrderBy(K => K, StringComparer.Ordinal).ToArray();
            var Text = new System.Text.StringBuilder();
            foreach (var Name in Names)
            {
                IParameter P;
                TryGetValue(Name, out P);
                Text.Append(Name).Append('=').Append(P == null ? null : P.AsString).Append(';');
            }
            return CRC.CRC32.Calculate(Text.ToString());
        }

        /// <summary>Removes empty entries and those attributed Volatile.</summary>
        public void Compact()
        {
            foreach (var P in this.ToList())
                if (P.Value == null || P.Value.Value == null || P.Value.Attributes.HasFlag(ParameterAttributes.Volatile))
                    Remove(P.Key);
        }

        /// <summary>Throws when a key required by a [Contains] attribute of this type is missing.</summary>
        public virtual void Validate()
        {
            foreach (Contains Required in GetType().GetCustomAttributes(typeof(Contains), true))
                if (!Required.Optional && !string.IsNullOrEmpty(Required.Key) && !ContainsKey(Required.Key))
                    throw new ArgumentException(string.Format("Missing required parameter '{0}'", Required.Key), Required.Key);
        }

        /// <summary>A new list holding the named parameters that this list contains.</summary>
        public ParameterList Subset(params string[] Names)
        {
            var Result = new ParameterList();
            foreach (var Name in Names)
            {
                IParameter P;
                if (TryGetValue(Name, out P))
                    Result[Name] = P;
            }
            return Result;
        }

        /// <summary>The named parameter's value as T, or null when the name is missing.</summary>
        public T ParameterValueAsTypeOf<T>(string Name) where T : class
        {
            IParameter P;
            return TryGetValue(Name, out P) && P != null ? P.AsTypeOf<T>() : null;
        }

        public override string ToString()
        {
            return string.Join(", ", Values.Select(P => P == null ? "" : P.ToString()));
        }
    }
}
