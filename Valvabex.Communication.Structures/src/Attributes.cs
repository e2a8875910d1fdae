/*
 * Declares three attributes that tag message classes and their fields with a wire name, a
 * description and a maximum length. Each attribute has static helpers that read it back through
 * reflection. The helpers pass inherit false, so only an attribute placed directly on the given
 * type or field counts. When the attribute is absent, each helper falls back to a default: the
 * type's own name, null, or int.MaxValue.
 */
using System;
using System.Reflection;

namespace Valvabex.Communication.Structures
{
    [AttributeUsage(AttributeTargets.Class)]
    public class MessageNameAttribute : Attribute
    {
        private string name;

        public MessageNameAttribute(string name)
        {
            this.name = name;
        }

        public string Name
        {
            get
            {
                return name;
            }
        }

        /// <summary>
        /// Returns the attribute's name when the type carries one directly, otherwise type.Name. A
        /// subclass of a tagged class therefore gets its own class name, because inherited
        /// attributes are ignored.
        /// </summary>
        public static string GetObjectName(Type type)
        {
            Attribute attribute = Attribute.GetCustomAttribute(type, typeof(MessageNameAttribute), false);
            if (attribute != null)
                return ((MessageNameAttribute)attribute).Name;
            return type.Name;
        }
    }

    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Field)]
    public class DescriptionAttribute : Attribute
    {
        private string description;

        public DescriptionAttribute(string description)
        {
            this.description = description;
        }

        public string Description
        {
            get
            {
                return description;
            }
        }

        public static string GetObjectDescription(Type type)
        {
            Attribute attribute = Attribute.GetCustomAttribute(type, typeof(DescriptionAttribute), false);
            if (attribute != null)
                return ((DescriptionAttribute)attribute).Description;
            return null;
        }

        public static string GetFieldDescription(FieldInfo field)
        {
            Attribute attribute = Attribute.GetCustomAttribute(field, typeof(DescriptionAttribute), false);
            if (attribute != null)
                return ((DescriptionAttribute)attribute).Description;
            return null;
        }
    }

    [AttributeUsage(AttributeTargets.Field)]
    public class MaxLengthAttribute : Attribute
    {
        private int length;

        public MaxLengthAttribute(int length)
        {
            this.length = length;
        }

        public int Length
        {
            get
            {
                return length;
            }
        }

        /// <summary>
        /// An untagged field yields int.MaxValue, so any length comparison against it passes
        /// without a special case.
        /// </summary>
        public static int GetMaxLength(FieldInfo field)
        {
            Attribute attribute = Attribute.GetCustomAttribute(field, typeof(MaxLengthAttribute), false);
            if (attribute != null)
                return ((MaxLengthAttribute)attribute).Length;
            return int.MaxValue;
        }
    }
}
