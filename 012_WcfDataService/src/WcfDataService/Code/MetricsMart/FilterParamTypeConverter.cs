/*
 * Converts a FilterParam to and from "name:value" text. ConvertFrom splits at the first colon and
 * builds a filter with one value, while ConvertTo uses FilterParam.ToString. Other source and
 * target types go to the base TypeConverter.
 */
using System;
using System.ComponentModel;
using System.Globalization;

namespace WcfDataService.Code.MetricsMart
{
    /// <summary>
    /// Reads and writes a FilterParam as "name:value" (the text after the first colon is the value),
    /// the form QueryStringConverter asks a type converter for.
    /// </summary>
    public sealed class FilterParamTypeConverter : TypeConverter
    {
        internal const char NameSeparator = ':';

        public override bool CanConvertFrom(ITypeDescriptorContext context, Type sourceType)
        {
            return sourceType == typeof(string) || base.CanConvertFrom(context, sourceType);
        }

        public override bool CanConvertTo(ITypeDescriptorContext context, Type destinationType)
        {
            return destinationType == typeof(string) || base.CanConvertTo(context, destinationType);
        }

        public override object ConvertFrom(ITypeDescriptorContext context, CultureInfo culture, object value)
        {
            var text = value as string;
            if (text == null)
            {
                return base.ConvertFrom(context, culture, value);
            }

            // Only the first colon splits, so "a:b:c" gives the name "a" and the value "b:c".
            int index = text.IndexOf(NameSeparator);
            // An index of -1 (no colon) or 0 (empty name, as in ":x") is rejected.
            if (index <= 0)
            {
                throw new FormatException(String.Format("Filter '{0}' is not of the form name{1}value.", text, NameSeparator));
            }

            // The text after the colon may be empty, so "status:" gives one empty-string value.
            return new FilterParam(text.Substring(0, index), text.Substring(index + 1));
        }

        public override object ConvertTo(ITypeDescriptorContext context, CultureInfo culture, object value, Type destinationType)
        {
            var filter = value as FilterParam;
            // A null value or any other type falls through to the base conversion.
            if (destinationType == typeof(string) && filter != null)
            {
                return filter.ToString();
            }

            return base.ConvertTo(context, culture, value, destinationType);
        }
    }
}
