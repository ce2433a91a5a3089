/*
 * Turns setting values into option text. `FontSize` renders either an absolute size or a
 * percentage. `SettingValueFormaters` picks a formatter for a value's type by naming convention:
 * it scans its own public nested types for one named after the type plus "Formater". If none
 * matches, it falls back to the shared default, which uses `ToString`. Each lookup result is
 * cached per requested type.
 */
using Ixbedor.Insight.Pdf.Settings;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Windows;
using System;
using System.Collections.Concurrent;
using System.Diagnostics.Contracts;
using System.Globalization;
using System.Drawing.Imaging;
using System.Drawing.Printing;
using System.Drawing;
using System.Linq.Expressions;
using System.Linq;
using System.Text.RegularExpressions;
namespace Ixbedor.Insight.Pdf.Settings
{
    public class FontSize : IOptList
    {
        public double? Value { get; set; }
        public int? Percent { get; set; }

        public FontSize()
        {
        }

        /// <summary>
        /// `Value` takes precedence over `Percent`. For example, Value 10.5 gives "10.5" in any
        /// culture, Percent 150 gives "150%", and neither gives an empty string.
        /// </summary>
        public string GetSettings()
        {
            if (this.Value != null)
            {
                return this.Value.Value.ToString(CultureInfo.InvariantCulture);
            }

            if (this.Percent != null)
            {
                return this.Percent.Value.ToString() + "%";
            }

            return string.Empty;
        }
    }

    /// <summary>
    /// Records which formatter type goes with a property or field.
    /// </summary>
    [System.AttributeUsage(
        System.AttributeTargets.Property | System.AttributeTargets.Field)]
    public class SettingPropertyAttribute : System.Attribute
    {
        public SettingPropertyAttribute(System.Type format)
        {
            this.Formater = format;
        }

        public System.Type Formater { get; }
    }

    internal class SettingValueFormaters
    {
        private static readonly Regex FormaterNameConvetion = new Regex("(?<TypeName>\\w+)Formater", RegexOptions.Compiled);

        private static readonly DefaultFormaterSetting Default = new DefaultFormaterSetting();

        /// <summary>
        /// Keyed by the type exactly as requested, so `Size` and `Size?` each get their own entry.
        /// </summary>
        private static readonly ConcurrentDictionary<System.Type, ISettingValueFormater> Formaters = new ConcurrentDictionary<System.Type, ISettingValueFormater>();

        public static ISettingValueFormater GetFormater(System.Type typeforFormat)
        {
            // A nullable type is unwrapped first, so `System.Windows.Size?` is matched by its
            // simple name "Size" and resolves to `SizeFormater`. The comparison uses `Type.Name`
            // only, without the namespace.
            return Formaters.GetOrAdd(typeforFormat, type =>
            {
                type = System.Nullable.GetUnderlyingType(type) ?? type;
                var formater = typeof(SettingValueFormaters)
                          .GetNestedTypes()
                          .Where(subType => typeof(ISettingValueFormater).IsAssignableFrom(subType))
                          .FirstOrDefault(subType =>
                           {
                               Match match = FormaterNameConvetion.Match(subType.Name);
                               return match.Success && match.Groups["TypeName"].Value == type.Name;
                           });

                if (formater != null)
                {
                    // A new instance is created per cache entry, while unmatched types all share
                    // `Default`.
                    return (ISettingValueFormater)Activator.CreateInstance(formater);
                }

                return Default;
            });
        }

        public class SizeFormater : ISettingValueFormater
        {
            public string Format(object obj)
            {
                // The cast throws unless `obj` is a boxed `System.Windows.Size`.
                return this.Format((System.Windows.Size)obj);
            }

            public string Format(System.Windows.Size size)
            {
                // Width and height are separated by a space, for example 595 by 842 gives "595
                // 842".
                return string.Format(CultureInfo.InvariantCulture, "{0} {1}", size.Width, size.Height);
            }
        }
    }

    internal class DefaultFormaterSetting : ISettingValueFormater
    {
        public string Format(object obj)
        {
            // A null value yields null, not an empty string.
            if (obj == null)
            {
                return null;
            }

            return obj.ToString();
        }
    }

    internal interface ISettingValueFormater
    {
        string Format(object obj);
    }
}
