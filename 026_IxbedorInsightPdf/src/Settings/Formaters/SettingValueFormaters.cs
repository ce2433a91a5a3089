/*
 * Chooses how a settings property value becomes PDFlib option text. On type initialization it
 * scans this assembly, nested types included, for classes marked ExternalTypeFormater and maps
 * each ForType to one shared instance; GetFormater then picks a formatter per property.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Windows;
using IxbeDor.Insight.Common;

namespace Ixbedor.Insight.Pdf.Settings.Formaters
{
    /// <summary>
    /// Форматеры для преобразования значений свойства в строку для параметров pdflib
    /// </summary>
    internal static class SettingValueFormaters
    {
        private static readonly DefaultFormaterSetting Default = new DefaultFormaterSetting();
        private static readonly Dictionary<Type, ISettingValueFormater> ExternalTypeFormaters;

        static SettingValueFormaters()
        {
            ExternalTypeFormaters = LoadFormaters(typeof(SettingValueFormaters).Assembly).ToDictionary();
        }

        private static IEnumerable<KeyValuePair<Type, ISettingValueFormater>> LoadFormaters(Assembly assembly)
        {
            var allTypes = assembly.GetTypes().TreeAsEnumerable(type => type.GetNestedTypes());
            foreach (var type in allTypes)
            {
                var forAttr = type.GetCustomAttribute<ExternalTypeFormaterAttribute>();
                if (forAttr != null)
                {
                    var formater = CreateFormater(type);
                    yield return new KeyValuePair<Type, ISettingValueFormater>(forAttr.ForType, formater);
                }
            }
        }

        private static ISettingValueFormater CreateFormater(Type type)
        {
            // Needs a public parameterless constructor; formatters named by FormaterAttribute get
            // a new instance on every call.
            return (ISettingValueFormater)Activator.CreateInstance(type);
        }

        public static ISettingValueFormater GetFormater(PropertyInfo propertyInfo)
        {
            // Precedence: attribute on the property, then attribute on its type, then the
            // registry, then Default.
            var attr = propertyInfo.GetCustomAttribute<FormaterAttribute>();
            if (attr != null)
                return CreateFormater(attr.Formater);

            // Nullable is unwrapped, so a Size? property such as FitImageSetting.BoxSize uses the
            // Size formatter.
            var propType = Nullable.GetUnderlyingType(propertyInfo.PropertyType) ?? propertyInfo.PropertyType;

            var attrType = propType.GetCustomAttribute<FormaterAttribute>();
            if (attrType != null)
                return CreateFormater(attrType.Formater);

            return ExternalTypeFormaters.GetValueOrDefault(propType, Default);
        }

        /// <summary>
        /// Uses the invariant culture's ToString, so doubles keep a decimal point and enums appear
        /// exactly as .NET prints them.
        /// </summary>
        private class DefaultFormaterSetting : ISettingValueFormater
        {
            public string Format(object obj)
            {
                // Null gives null, which GetSettings treats as an unset option.
                if (obj == null)
                    return null;

                return Convert.ToString(obj, CultureInfo.InvariantCulture);
            }
        }
    }
}
