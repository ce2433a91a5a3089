using System;
using System.ComponentModel;
using System.Reflection;

namespace IxbeDor.Insight.Common.TypeUtils
{
    /// <summary>
    /// Texts of enum values.
    /// </summary>
    public static class EnumHelper
    {
        /// <summary>
        /// The [Description] of the value's member, or the member's name when it has none (or the
        /// value is no single member).
        /// </summary>
        public static string GetEnumDescription(this Enum value)
        {
            var field = value.GetType().GetField(value.ToString(), BindingFlags.Public | BindingFlags.Static);
            var attribute = field == null ? null : field.GetCustomAttribute<DescriptionAttribute>();
            return attribute != null ? attribute.Description : value.ToString();
        }

        /// <summary>
        /// The text shown for a value: its [Description], else its member name.
        /// </summary>
        public static string GetEnumDisplayName(this Enum value)
        {
            return GetEnumDescription(value);
        }

        /// <summary>
        /// The name an enum type has in the web client's scripts: the type name starting with a
        /// lower-case letter (ETimeInterval gives eTimeInterval).
        /// </summary>
        public static string EnumToJsName(string enumName)
        {
            if (string.IsNullOrEmpty(enumName))
            {
                return enumName;
            }
            return char.ToLowerInvariant(enumName[0]) + enumName.Substring(1);
        }
    }
}
