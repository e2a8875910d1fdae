/*
 * Adds typed lookups with fallbacks to IParameters collections, along with merging same-named
 * value-type entries into arrays, dictionary import and export, JSON-valued entries, and
 * property-named access. Spawn fills a new typed list with only the names that GetDeclaredNames
 * reads from Contains attributes on that type. The Auto methods take their key from the calling
 * method's stack frame, so they must be called directly inside the property accessor whose name is
 * the key.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using Valvabex.Generics.Attributes;
namespace Valvabex.Generics.Extensions
{
    public static class ParametersExtensions
    {
        /// <summary>
        /// A found entry is converted with AsTypeOf; otherwise Default is returned, which is null
        /// when not given.
        /// </summary>
        public static TValue TryGetTypeByName<TValue>(this IParameters ToExtend, String Name, TValue Default = null)
            where TValue : class
        {
            IParameter Val;
            if (ToExtend.TryGetValue(Name, out Val))
                return Val.AsTypeOf<TValue>();

            if (Default != null)
                return Default;

            return default(TValue);
        }

        /// <summary>
        /// A found entry always wins; with neither an entry nor a Default, the struct's zero value
        /// is returned, e.g. 0 for int.
        /// </summary>
        public static TValue TryGetValueTypeByName<TValue>(this IParameters ToExtend, String Name, TValue? Default = null)
            where TValue : struct
        {
            IParameter Val;
            if (ToExtend.TryGetValue(Name, out Val))
                return Val.AsValueTypeOf<TValue>();

            if (Default.HasValue)
                return Default.Value;

            return default(TValue);
        }

        /// <summary>
        /// Aggregates an array out of different parameters list with identical names and of the given value type.
        /// </summary>
        public static void Aggregate<TValue>(this IParameters Aggregated, IParameters ToAggregate)
            where TValue : struct
        {
            foreach (var P in ToAggregate)
            {
                try
                {
                    // The boxed raw value must be exactly TValue, so for int an entry holding a
                    // long is skipped.
                    if (!(P.Value.Value is TValue))
                        continue;
                    IParameter Existing;
                    // An existing key's array is read back and extended; two lists holding X=1 and
                    // X=2 end as X = {1, 2}.
                    var lValues = Aggregated.TryGetValue(P.Key, out Existing) ?
                        Existing.AsTypeOf<TValue[]>().ToList() : new List<TValue>();

                    lValues.Add(P.Value.AsValueTypeOf<TValue>());
                    // The grown array is re-added under the same key; an exception for one entry
                    // is logged with its key and the loop goes on.
                    Aggregated.AddAsParameter(P.Key, lValues.ToArray());
                }
                catch (Exception Ex)
                {
                    Log.Initialize().Error(String.Format("Aggregate Failure: {0}", P.Key), Ex);
                }
            }
        }


        /// <summary>
        /// Aggregates an array out of different parameters list with identical names and of the given value type.
        /// </summary>
        public static IParameters Aggregate<TValue>(this List<IParameters> ToAggregate)
            where TValue : struct
        {
            // Lists merge in order, so each array keeps the order of the lists.
            var R = new ParameterList();
            foreach (var P in ToAggregate)
                Aggregate<TValue>(R, P);
            return R;
        }

        /// <summary>
        /// Extracts the declared constant parameter names from a setting class.
        /// </summary>
        public static String[] GetDeclaredNames<TParameters>(this TParameters ToList)
            where TParameters : IParameters
        {
            // Keys come from Contains attributes on the compile-time type TParameters, not the
            // runtime type of ToList; with no attributes the result is empty.
            var attributes = AttributeFactory.GetForType<Contains>(typeof(TParameters));
            if (attributes != null)
            {
                return attributes.Select(p => p.Key).ToArray();
            }
            return new string[] { };
        }

        /// <summary>
        /// Extract and prepares an instance parameters based on the current list Parameters type.
        /// </summary>
        public static TParameters Spawn<TParameters>(this IParameters Source)
            where TParameters : IParameters, new()
        {
            // Only declared names are copied; declared names absent from Source stay absent, and
            // undeclared Source entries are ignored.
            var lResult = new TParameters();
            foreach (var p in lResult.GetDeclaredNames())
            {
                IParameter lIP;
                if (Source.TryGetValue(p, out lIP))
                    lResult.AddOrReplace(lIP);
            }

            return lResult;
        }

        /// <summary>
        /// Import a fully populated dictionary to current parameter list
        /// </summary>
        public static void ImportDictionary<T>(this IParameters ToExtend, Dictionary<String, T> ToImport)
        {
            Validations.NotNull(ToExtend, "ToExtend");
            // A null dictionary imports nothing.
            if (ToImport == null)
                return;

            foreach (var kvp in ToImport)
                ToExtend.AddAsParameter(kvp.Key, kvp.Value);
        }

        /// <summary>
        /// Import a fully populated dictionary to current parameter list
        /// </summary>
        public static void ImportDictionary<TEnumKeys>(this IParameters ToExtend, IDictionary ToImport)
            where TEnumKeys : struct
        {
            Validations.NotNull(ToExtend, "ToExtend");
            if (ToImport == null)
                return;

            foreach (var kk in ToImport.Keys)
            {
                var Key = kk.ToString();
                TEnumKeys option;
                // Only keys whose text parses as a TEnumKeys name or numeric value are imported;
                // the others are dropped silently.
                if (Enum.TryParse<TEnumKeys>(Key, out option))
                {
                    ToExtend.AddAsParameter(Key, ToImport[kk]);
                }
            }
        }

        /// <summary>
        /// Export the given parameter list into a dictionary.
        /// </summary>
        public static void ExportIntoDictionary(this IParameters ToExtend, IDictionary ToExportInto)
        {
            Validations.NotNull(ToExtend, "ToExtend");
            if (ToExportInto == null)
                return;

            foreach (var p in ToExtend)
            {
                // Keys already present are overwritten and others are added, so dictionary entries
                // missing from the list stay.
                if (ToExportInto.Contains(p.Key))
                    ToExportInto[p.Key] = p.Value.Value;
                else
                    ToExportInto.Add(p.Key, p.Value.Value);
            }
        }

        public static void AddJsonParameter(this IParameters ToExtend, String Name, Object JSONValue)
        {
            // The value is stored as JSON text and replaces any same-named entry; GetJsonParameter
            // deserializes that text back to T.
            var Parameter = new Parameter() { Name = Name, Value = Serialization.ToJsonByContract(JSONValue) };
            ToExtend.AddOrReplace(Parameter);
        }

        public static T GetJsonParameter<T>(this IParameters ToExtend, String Name)
        {
            return Serialization.FromJsonByContract<T>(ToExtend[Name].AsString);
        }

        public static void AutoSet<T>(this IParameters ToExtend, T ToSet)
        {
            // Frame 1 is the direct caller, so inside the setter of a property Speed the name
            // set_Speed becomes the key Speed; from an ordinary method, its whole name is used.
            var lMethodName = new StackTrace().GetFrame(1).GetMethod().Name;
            if (lMethodName.Substring(0, "set_".Length) == "set_")
                lMethodName = lMethodName.Remove(0, "set_".Length);
            ToExtend.AddAsParameter(lMethodName, ToSet);
        }

        public static T AutoGetValueType<T>(this IParameters ToExtend, T? Default)
            where T : struct
        {
            // Strips get_ the same way, so a property's getter and setter share one key; Default
            // applies when that key is absent.
            var lMethodName = new StackTrace().GetFrame(1).GetMethod().Name;
            if (lMethodName.Substring(0, "get_".Length) == "get_")
                lMethodName = lMethodName.Remove(0, "get_".Length);
            return ToExtend.TryGetValueTypeByName<T>(lMethodName, Default);
        }

        public static T AutoGetType<T>(this IParameters ToExtend, T Default)
            where T : class
        {
            // Same as AutoGetValueType, but for reference types, falling back to Default.
            var lMethodName = new StackTrace().GetFrame(1).GetMethod().Name;
            if (lMethodName.Substring(0, "get_".Length) == "get_")
                lMethodName = lMethodName.Remove(0, "get_".Length);
            return ToExtend.TryGetTypeByName<T>(lMethodName, Default);
        }
    }
}
