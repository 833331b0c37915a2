using System;
using System.Reflection;

namespace UltraViewEVP.Tools
{
    /// <summary>
    /// Text of an enum member, as files and the registry hold it.
    /// </summary>
    [AttributeUsage(AttributeTargets.Field)]
    public sealed class StringValue : Attribute
    {
        private readonly string value;

        public StringValue(string value)
        {
            this.value = value;
        }

        public string Value
        {
            get { return value; }
        }
    }

    /// <summary>
    /// Turns enum members into their StringValue text and back. Members without a StringValue are
    /// known by their names.
    /// </summary>
    public static class EnumDescription
    {
        public static object Parse(Type enumType, string value)
        {
            return Parse(enumType, value, false);
        }

        /// <summary>
        /// The StringValue texts are searched first, then the member names; an unknown text throws
        /// ArgumentException.
        /// </summary>
        public static object Parse(Type enumType, string value, bool ignoreCase)
        {
            StringComparison comparison = ignoreCase ? StringComparison.OrdinalIgnoreCase : StringComparison.Ordinal;
            foreach (FieldInfo field in enumType.GetFields(BindingFlags.Public | BindingFlags.Static))
            {
                StringValue text = (StringValue)Attribute.GetCustomAttribute(field, typeof(StringValue));
                if (text != null && string.Equals(text.Value, value, comparison))
                {
                    return field.GetValue(null);
                }
            }
            return Enum.Parse(enumType, value, ignoreCase);
        }

        public static string GetValue(this Enum value)
        {
            FieldInfo field = value.GetType().GetField(value.ToString());
            if (field != null)
            {
                StringValue text = (StringValue)Attribute.GetCustomAttribute(field, typeof(StringValue));
                if (text != null)
                {
                    return text.Value;
                }
            }
            return value.ToString();
        }
    }
}
