/*
 * Holds one data-contract name/value pair whose Value stays the stored object; each As... member
 * converts it again on every read instead of keeping a converted copy. The KnownType list lets
 * arrays and nested ParameterList values travel in Value through serialization. ConvertTo is
 * shared, so other code converts values by the same rules.
 */
using System;
using System.Runtime.Serialization;

namespace Valvabex.Generics
{
    /// <summary>
    /// A named value with attributes; the As... members convert the value on reading.
    /// </summary>
    [DataContract(Namespace = "")]
    [KnownType(typeof(ParameterList))]
    [KnownType(typeof(string[]))]
    [KnownType(typeof(int[]))]
    [KnownType(typeof(uint[]))]
    [KnownType(typeof(double[]))]
    [KnownType(typeof(bool[]))]
    [KnownType(typeof(Guid[]))]
    public class Parameter : IParameter
    {
        private string m_DisplayName;

        [DataMember]
        public virtual string Name { get; set; }

        [DataMember]
        public virtual object Value { get; set; }

        [DataMember]
        public virtual ParameterAttributes Attributes { get; set; }

        /// <summary>Falls back to Name when no display name was given.</summary>
        [DataMember]
        public virtual string DisplayName
        {
            // An empty display name also falls back, so setting "" shows Name again.
            get { return string.IsNullOrEmpty(m_DisplayName) ? Name : m_DisplayName; }
            set { m_DisplayName = value; }
        }

        /// <summary>
        /// A null Value reads as 0 here and in AsDouble, and as false in AsBoolean; a value that
        /// cannot convert throws.
        /// </summary>
        public int AsInt { get { return Convert.ToInt32(Value); } }

        public double AsDouble { get { return Convert.ToDouble(Value); } }

        public string AsString { get { return Value == null ? null : Value.ToString(); } }

        public bool AsBoolean { get { return Convert.ToBoolean(Value); } }

        public IParameters AsParameterList { get { return Value as IParameters; } }

        public T AsTypeOf<T>() where T : class
        {
            // Null and values already of type T are returned as they are; anything else goes
            // through ChangeType, which throws for values without IConvertible.
            if (Value == null || Value is T)
                return (T)Value;
            return (T)Convert.ChangeType(Value, typeof(T));
        }

        public T AsValueTypeOf<T>() where T : struct
        {
            // Uses ConvertTo, so text such as "00:01:30" becomes a TimeSpan and enums accept names
            // or numbers.
            return (T)ConvertTo(Value, typeof(T));
        }

        public T AsEnumOf<T>()
        {
            if (Value is T)
                return (T)Value;
            // Names match without regard to case, so "red" gives Red; other values are taken as
            // the enum's number.
            if (Value is string)
                return (T)Enum.Parse(typeof(T), (string)Value, true);
            return (T)Enum.ToObject(typeof(T), Value);
        }

        /// <summary>
        /// Converts a value to the given type: enums by name or number, TimeSpan and Guid from text,
        /// the rest through IConvertible.
        /// </summary>
        internal static object ConvertTo(object ToConvert, Type To)
        {
            if (ToConvert == null || To.IsInstanceOfType(ToConvert))
                return ToConvert;
            if (To.IsEnum)
                return ToConvert is string ? Enum.Parse(To, (string)ToConvert, true) : Enum.ToObject(To, ToConvert);
            if (To == typeof(TimeSpan))
                return TimeSpan.Parse(ToConvert.ToString());
            if (To == typeof(Guid))
                return Guid.Parse(ToConvert.ToString());
            // The invariant culture makes "1.5" read as one and a half on every machine.
            return Convert.ChangeType(ToConvert, To, System.Globalization.CultureInfo.InvariantCulture);
        }

        public virtual object Clone()
        {
            // A shallow copy: the clone shares the Value object, so a nested list is not
            // duplicated.
            return MemberwiseClone();
        }

        public override string ToString()
        {
            // For example, "Port=8080".
            return string.Format("{0}={1}", Name, Value);
        }
    }
}
