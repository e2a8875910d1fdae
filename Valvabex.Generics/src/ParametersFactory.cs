using System;
using System.Linq;
using System.Reflection;

namespace Valvabex.Generics
{
    /// <summary>
    /// Builds parameter lists from the properties of an object marked with a given attribute, and
    /// sets such properties back from a list. Entries are named "Context.Property", or "Property"
    /// when no context is given.
    /// </summary>
    public static class ParametersFactory
    {
        private static PropertyInfo[] GetMarked(Type Of, Type AttributeType)
        {
            return Of.GetProperties(BindingFlags.Instance | BindingFlags.Public)
                .Where(p => p.GetIndexParameters().Length == 0 && (AttributeType == null || p.IsDefined(AttributeType, true)))
                .ToArray();
        }

        private static string GetName(string Context, PropertyInfo Property)
        {
            return string.IsNullOrEmpty(Context) ? Property.Name : Context + "." + Property.Name;
        }

        /// <summary>
        /// A list of the readable properties of Source marked with AttributeType (all when null). A
        /// getter that throws leaves its property out, unless ThrowOnError is set.
        /// </summary>
        public static IParameters CreateFrom<T>(T Source, string Context = null, Type AttributeType = null, bool ThrowOnError = false)
        {
            Validations.NotNull(Source, "Source");
            var Result = new ParameterList();
            foreach (var Property in GetMarked(Source.GetType(), AttributeType).Where(p => p.CanRead))
            {
                object Value;
                try { Value = Property.GetValue(Source, null); }
                catch (TargetInvocationException Ex)
                {
                    if (ThrowOnError) throw Ex.InnerException ?? Ex;
                    continue;
                }
                Result.AddAsParameter(GetName(Context, Property), Value);
            }
            return Result;
        }

        /// <summary>
        /// Sets the writable properties of Target marked with AttributeType from the entries of
        /// Source named after them; values are converted to the property type.
        /// </summary>
        public static void MergeFrom<T>(IParameters Source, ref T Target, string Context = null, Type AttributeType = null)
        {
            Validations.NotNull(Source, "Source");
            Validations.NotNull(Target, "Target");
            foreach (var Property in GetMarked(Target.GetType(), AttributeType).Where(p => p.CanWrite))
            {
                IParameter Found;
                if (!Source.TryGetValue(GetName(Context, Property), out Found) || Found == null)
                    continue;
                var To = Nullable.GetUnderlyingType(Property.PropertyType) ?? Property.PropertyType;
                Property.SetValue(Target, Parameter.ConvertTo(Found.Value, To), null);
            }
        }
    }
}
