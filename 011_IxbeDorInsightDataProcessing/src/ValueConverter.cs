using IxbeDor.Insight.Common;
using System;
using System.Globalization;
using ValueParser = IxbeDor.Insight.DataProcessing.ValueParser;

namespace IxbeDor.Insight.DataProcessing {
    /// <summary>
    /// Converts values between the ETypeKind kinds. The culture is invariant unless a format
    /// provider is given.
    /// </summary>
    public static class ValueConverter
    {
        /// <summary>
        /// Throws ArgumentNullException for null and FormatException when the value cannot be
        /// converted.
        /// </summary>
        public static object ConvertValue(object value, ETypeKind type, IFormatProvider format = null)
        {
            if (value == null)
            {
                throw new ArgumentNullException(nameof(value));
            }

            if (!TryConvertValue(value, type, format, out var result))
            {
                throw new FormatException($"Converting value \"{value}\" to {type} failed.");
            }

            return result;
        }

        /// <summary>
        /// A null value fails every branch of TryConvertValue, so it yields the default.
        /// </summary>
        public static object ConvertValueOrDefault(object value, ETypeKind type, IFormatProvider format = null, object @default = null)
        {
            if (!TryConvertValue(value, type, format, out var result))
            {
                return @default;
            }

            return result;
        }

        public static bool TryConvertValue(object value, ETypeKind type, out object result)
        {
            return TryConvertValue(value, type, null, out result);
        }

        public static bool TryConvertValue(object value, ETypeKind type, IFormatProvider format, out object result)
        {
            // Defaulting to the invariant culture keeps results independent of the thread's
            // culture.
            format = format ?? CultureInfo.InvariantCulture;

            // bool counts as integral, so true converts to 1 and 1.0.
            bool IsIntegralNumber(object v)
            {
                return v is bool || v is byte || v is sbyte || v is short
                     || v is ushort || v is int || v is uint || v is long || v is ulong;
            }

            bool IsFractional(object v)
            {
                return v is float || v is double || v is decimal;
            }

            switch (type)
            {
                case ETypeKind.String:
                // Nop is handled exactly like String.
                case ETypeKind.Nop:
                    if (value != null)
                    {
                        // A string is returned as is. Any other value is formatted with the
                        // provider, e.g. 1.5 becomes "1.5" under the invariant culture.
                        result = value as string ?? ValueFormatter.ToString(value, format);
                        return true;
                    }

                    break;

                case ETypeKind.Int:
                    if (IsIntegralNumber(value) || IsFractional(value))
                    {
                        // Convert.ToInt32 rounds fractional values to the nearest even integer, so
                        // 2.5 becomes 2 and 3.5 becomes 4. Values outside the int range, and NaN,
                        // return false.
                        try
                        {
                            result = Convert.ToInt32(value, format);
                        }
                        catch (OverflowException)
                        {
                            break;
                        }
                        return true;
                    }
                    else if (value is string)
                    {
                        var str = (string)value;
                        // ParseNumber tries int, then double, then decimal. ParseBoolean is the
                        // last fallback, so "true" becomes 1 and "2.5" becomes 2.
                        var number = ValueParser.ParseNumber(str, format) ?? ValueParser.ParseBoolean(str, format);

                        if (number != null)
                        {
                            try
                            {
                                result = Convert.ToInt32(number, format);
                            }
                            catch (OverflowException)
                            {
                                break;
                            }
                            return true;
                        }
                    }

                    break;

                case ETypeKind.Float:
                    if (IsFractional(value) || IsIntegralNumber(value))
                    {
                        result = Convert.ToDouble(value, format);
                        return true;
                    }
                    else if (value is string)
                    {
                        var str = (string)value;
                        // The boolean fallback lets "true" become 1.0 and "false" become 0.0.
                        var number = ValueParser.ParseFractional(str, format) ?? ValueParser.ParseBoolean(str, format);

                        if (number != null)
                        {
                            result = Convert.ToDouble(number, format);
                            return true;
                        }
                    }

                    break;

                case ETypeKind.Bool:
                    if (value is bool)
                    {
                        result = value;
                        return true;
                    }
                    else if (IsIntegralNumber(value) || IsFractional(value))
                    {
                        // Activator.CreateInstance on the value's own type gives its zero, so only
                        // zero counts as false. For example, 0 and 0.0 give false, while -1 and
                        // 0.5 give true.
                        var emptyValue = Activator.CreateInstance(value.GetType());
                        result = !object.Equals(value, emptyValue);
                        return true;
                    }
                    else if (value is string)
                    {
                        // Accepts "true" and "false", or a number where nonzero means true.
                        var boolean = ValueParser.ParseBoolean((string)value, format);

                        if (boolean != null)
                        {
                            result = boolean;
                            return true;
                        }
                    }

                    break;

                case ETypeKind.DateTime:
                    if (value is DateTime)
                    {
                        result = value;
                        return true;
                    }
                    else if (value is string)
                    {
                        var dateTime = ValueParser.ParseDateTime((string)value, format);

                        if (dateTime != null)
                        {
                            // Boxing a non-null DateTime? stores a plain DateTime, so the
                            // (DateTime) cast in ToDateTime succeeds.
                            result = dateTime;
                            return true;
                        }
                    }

                    break;

                case ETypeKind.Guid:
                    if (value is Guid)
                    {
                        result = value;
                        return true;
                    }
                    else if (value is string)
                    {
                        var guid = ValueParser.ParseGuid((string)value);

                        if (guid != null)
                        {
                            result = guid;
                            return true;
                        }
                    }

                    break;

                case ETypeKind.Binary:
                    // Only an existing byte array is accepted. Strings are not decoded.
                    if (value is byte[])
                    {
                        result = value;
                        return true;
                    }

                    break;
            }

            result = null;
            return false;
        }

        /// <remarks>
        /// This method throws an exception when it is not possible to convert the <paramref name="value"/>
        /// to a string.
        /// </remarks>
        public static string ToString(object value, IFormatProvider format = null)
        {
            return (string)ConvertValue(value, ETypeKind.String, format);
        }

        /// <remarks>
        /// This method throws an exception when it is not possible to convert the <paramref name="value"/>
        /// to an integer number.
        /// </remarks>
        public static int ToInt(object value, IFormatProvider format = null)
        {
            return (int)ConvertValue(value, ETypeKind.Int, format);
        }

        /// <remarks>
        /// This method throws an exception when it is not possible to convert the <paramref name="value"/>
        /// to a fractional number.
        /// </remarks>
        public static double ToFloat(object value, IFormatProvider format = null)
        {
            return (double)ConvertValue(value, ETypeKind.Float, format);
        }

        /// <remarks>
        /// This method throws an exception when it is not possible to convert the <paramref name="value"/>
        /// to a boolean value.
        /// </remarks>      
        public static bool ToBool(object value, IFormatProvider format = null)
        {
            return (bool)ConvertValue(value, ETypeKind.Bool, format);
        }

        /// <remarks>
        /// This method throws an exception when it is not possible to convert the <paramref name="value"/>
        /// to a date and time value.
        /// </remarks>  
        public static DateTime ToDateTime(object value, IFormatProvider format = null)
        {
            return (DateTime)ConvertValue(value, ETypeKind.DateTime, format);
        }

        /// <remarks>
        /// This method throws an exception when it is not possible to convert the <paramref name="value"/>
        /// to a GUID.
        /// </remarks>    
        public static Guid ToGuid(object value, IFormatProvider format = null)
        {
            return (Guid)ConvertValue(value, ETypeKind.Guid, format);
        }

        /// <remarks>
        /// This method throws an exception when it is not possible to convert the <paramref name="value"/>
        /// to a binary value.
        /// </remarks> 
        public static byte[] ToBinary(object value, IFormatProvider format = null)
        {
            return (byte[])ConvertValue(value, ETypeKind.Binary, format);
        }

        /// <remarks>
        /// This method produces no exception and returns <paramref name="default"/>
        /// value when it is not possible to convert the <paramref name="value"/>.
        /// </remarks> 
        public static string ToStringOrDefault(object value, IFormatProvider format = null, string @default = null)
        {
            return (string)ConvertValueOrDefault(value, ETypeKind.String, format, @default);
        }

        /// <remarks>
        /// This method produces no exception and returns <paramref name="default"/> value
        /// when it is not possible to convert the <paramref name="value"/>.
        /// </remarks> 
        public static int? ToIntOrDefault(object value, IFormatProvider format = null, int? @default = null)
        {
            return (int?)ConvertValueOrDefault(value, ETypeKind.Int, format, @default);
        }

        /// <remarks>
        /// This method produces no exception and returns <paramref name="default"/> value
        /// when it is not possible to convert the <paramref name="value"/>.
        /// </remarks> 
        public static double? ToFloatOrDefault(object value, IFormatProvider format = null, double? @default = null)
        {
            return (double?)ConvertValueOrDefault(value, ETypeKind.Float, format, @default);
        }

        /// <remarks>
        /// This method produces no exception and returns <paramref name="default"/> value
        /// when it is not possible to convert the <paramref name="value"/>.
        /// </remarks> 
        public static bool? ToBoolOrDefault(object value, IFormatProvider format = null, bool? @default = null)
        {
            return (bool?)ConvertValueOrDefault(value, ETypeKind.Bool, format, @default);
        }

        /// <remarks>
        /// This method produces no exception and returns <paramref name="default"/> value
        /// when it is not possible to convert the <paramref name="value"/>.
        /// </remarks> 
        public static DateTime? ToDateTimeOrDefault(object value, IFormatProvider format = null, DateTime? @default = null)
        {
            return (DateTime?)ConvertValueOrDefault(value, ETypeKind.DateTime, format, @default);
        }

        /// <remarks>
        /// This method produces no exception and returns <paramref name="default"/> value
        /// when it is not possible to convert the <paramref name="value"/>.
        /// </remarks> 
        public static Guid? ToGuidOrDefault(object value, IFormatProvider format = null, Guid? @default = null)
        {
            return (Guid?)ConvertValueOrDefault(value, ETypeKind.Guid, format, @default);
        }

        /// <remarks>
        /// This method produces no exception and returns <paramref name="default"/> value
        /// when it is not possible to convert the <paramref name="value"/>.
        /// </remarks> 
        public static byte[] ToBinaryOrDefault(object value, IFormatProvider format = null, byte[] @default = null)
        {
            return (byte[])ConvertValueOrDefault(value, ETypeKind.Binary, format, @default);
        }
    }
}
