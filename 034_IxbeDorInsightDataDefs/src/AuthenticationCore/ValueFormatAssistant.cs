/*
 * Static helpers that turn raw values into display text through named Format rules.
 * FormatObjectValue drops arrays, converts numbers to double and passes them to FormatValue, which
 * resolves a rule through GetFormat; missing rules or thrown errors fall back to plain ToString.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Xml.Serialization;

namespace IxbeDor.Insight.DataDefs.AuthenticationCore
{
    public class ValueFormatAssistant
    {

        public static double ConvertValueToDouble(object value)
        {
            // Null counts as zero, while text that does not parse gives NaN, e.g. "abc" yields
            // NaN; parsing uses the current culture.
            if (value == null) return 0.0;

            double tempValue;
            if (!double.TryParse(value.ToString(), out tempValue))
            {
                return double.NaN;
            }
            return tempValue;
        }

        public static string FormatValueByDefault(object value)
        {
            if (value == null) return String.Empty;

            try
            {
                // DateTime is checked before IFormattable, which it also implements, so dates get
                // the invariant default layout instead of "g".
                if (value is System.DateTime)
                {
                    return ((DateTime)value).ToString(CultureInfo.InvariantCulture);
                }
                if (value is IFormattable)
                {
                    return ((IFormattable)value).ToString("g", CultureInfo.InvariantCulture);
                }
                return value.ToString();
            }
            catch (Exception)
            {
                return value.ToString();
            }

        }

        public static string FormatObjectValue(IEnumerable<Format> formats, object value,string formatName,User user)
        {
            try
            {
                if (value is Array) return String.Empty;
                if (value is IFormattable)
                {
                    return FormatValue(formats,Convert.ToDouble(value),formatName,user);
                }
                else
                {
                    return value == null ? String.Empty : value.ToString();
                }
            }
            catch
            {
                return value == null?String.Empty:value.ToString();
            }
        }

        /// <summary>
        /// The value in the given format (a found format rule); without one, or for a value that is
        /// not a number, as FormatObjectValue above does.
        /// </summary>
        public static string FormatObjectValue(object value, User user, Format format)
        {
            try
            {
                if (value is Array) return String.Empty;
                if (value is IFormattable && format != null)
                {
                    return format.FormatValue(Convert.ToDouble(value), user);
                }
                return value == null ? String.Empty : value.ToString();
            }
            catch
            {
                return value == null ? String.Empty : value.ToString();
            }
        }

        /// <summary>
        /// 对数值进行格式化
        /// </summary>
        public static string FormatValue(IEnumerable<Format> formats,double value, string formatName,User user)
        {
            var format = GetFormat(formats,formatName);
            // No rule found, even after the defaults, gives the number in current-culture text.
            if (format == null) return value.ToString();

            try
            {
                return format.FormatValue(value,user);
            }
            catch
            {
                return value.ToString();
            }
        }

        /// <summary>
        /// 根据名称得到格式化规则，如果指定名称的格式化规则不存在则使用默认的格式化规则
        /// </summary>
        public static Format GetFormat(IEnumerable<Format> formats,string formatName, bool useDefault=true)
        {
            Format defaulFormat=null;
            //首先在指定的列表中查找
            foreach (var item in formats)
            {
                // A name match returns at once; otherwise the last item named "Number" is
                // remembered.
                if (item.Name == formatName) return item;
                if (item.Name == "Number") defaulFormat = item; 
            }

            // With useDefault, the search repeats once over Format.GetDefaultFormats() with
            // useDefault false, and the "Number" item from the given list is not used: a missing
            // name resolves to the defaults' own match, their "Number" item, or null.
            if (useDefault)
                return GetFormat(Format.GetDefaultFormats(), formatName, false);
            else
                return defaulFormat;
        }
    }
}
