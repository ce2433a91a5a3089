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
    }
}
