/*
 * Converts whatever a provider puts in a record column into the wanted CLR type, so callers need
 * not know whether a count came back as int, long or decimal. Every public reader fetches the raw
 * object with GetValue and hands it to one private To* converter. The nullable readers test IsNull
 * first and return null. The safe readers wrap the nullable ones with a fixed empty value. The
 * kind-based readers choose the converter at run time from an ETypeKind, and GetTypeKindType names
 * the CLR type that choice yields.
 */
using System;
using System.Data;
using System.Globalization;

namespace IxbeDor.Insight.Common.TypeUtils
{
    /// <summary>
    /// Reads typed values from a data record whatever type the provider returns (a count may come
    /// back as long or decimal, a Guid as text or bytes). GetTyped* expects a value,
    /// GetTypedNullable* gives null for DBNull, and GetTypedSafe* gives the type's empty value
    /// for DBNull.
    /// </summary>
    public static class TypedReader
    {
        /// <summary>
        /// Invariant culture keeps text and number conversion independent of the machine's locale:
        /// "1.5" reads as 1.5 everywhere, where a culture with a decimal comma would fail or
        /// misread it.
        /// </summary>
        private static readonly CultureInfo Culture = CultureInfo.InvariantCulture;

        #region Value conversion

        /// <summary>
        /// Providers report a missing value as DBNull.Value, and a record may also give a plain
        /// null; both count as no value.
        /// </summary>
        private static bool IsNull(object value)
        {
            return value == null || value == DBNull.Value;
        }

        private static int ToInt(object value)
        {
            // Convert.ToInt32 rounds fractional values to even (2.5 gives 2, 3.5 gives 4). It
            // throws OverflowException for a long or decimal outside the int range, and
            // InvalidCastException for DBNull, so only the nullable path accepts a missing value.
            return value is int i ? i : Convert.ToInt32(value, Culture);
        }

        private static double ToFloat(object value)
        {
            // A decimal is widened to double and may lose digits beyond about 15 significant
            // places.
            return value is double d ? d : Convert.ToDouble(value, Culture);
        }

        private static bool ToBool(object value)
        {
            switch (value)
            {
                case bool b:
                    return b;
                case string s:
                    // Text is first tried as "true"/"false" in any case; otherwise it must be an
                    // integer, so "1" or "-3" give true, "0" gives false, and text such as "yes"
                    // throws FormatException.
                    return bool.TryParse(s, out var parsed) ? parsed : Convert.ToInt64(s, Culture) != 0;
                default:
                    return Convert.ToBoolean(value, Culture);
            }
        }

        private static DateTime ToDateTime(object value)
        {
            switch (value)
            {
                case DateTime dateTime:
                    return dateTime;
                case DateTimeOffset offset:
                    // Keeps the stored clock time and drops the offset: 10:00 at +02:00 becomes
                    // 10:00 with no zone attached.
                    return offset.DateTime;
                default:
                    return Convert.ToDateTime(value, Culture);
            }
        }

        private static Guid ToGuid(object value)
        {
            switch (value)
            {
                case Guid guid:
                    return guid;
                case byte[] bytes:
                    // The Guid byte constructor needs exactly 16 bytes and throws
                    // ArgumentException otherwise. Its byte order matches Guid.ToByteArray, so a
                    // Guid written through ToBinary reads back unchanged.
                    return new Guid(bytes);
                default:
                    // Any other value is parsed from its text, so a string column must hold a Guid
                    // in a form the Guid constructor accepts.
                    return new Guid(Convert.ToString(value, Culture));
            }
        }

        private static string ToText(object value)
        {
            // Strings pass through as they are; other values are formatted with invariant culture,
            // so 1.5 becomes "1.5".
            return value as string ?? Convert.ToString(value, Culture);
        }

        private static byte[] ToBinary(object value)
        {
            switch (value)
            {
                case byte[] bytes:
                    return bytes;
                case Guid guid:
                    return guid.ToByteArray();
                case string text:
                    // Text columns are expected to hold Base64; other text throws FormatException.
                    return Convert.FromBase64String(text);
                default:
                    // Reached for any other type, including DBNull when GetTypedBinary is called
                    // on a missing value.
                    throw new InvalidCastException($"Cannot read a value of type {value.GetType()} as binary.");
            }
        }

        #endregion

        #region Values

        /// <summary>
        /// The GetTyped readers pass DBNull straight to the converter, so they suit only columns
        /// known to hold a value.
        /// </summary>
        public static int GetTypedInt(this IDataRecord record, int index) => ToInt(record.GetValue(index));

        public static double GetTypedFloat(this IDataRecord record, int index) => ToFloat(record.GetValue(index));

        public static bool GetTypedBool(this IDataRecord record, int index) => ToBool(record.GetValue(index));

        public static DateTime GetTypedDateTime(this IDataRecord record, int index) => ToDateTime(record.GetValue(index));

        public static Guid GetTypedGuid(this IDataRecord record, int index) => ToGuid(record.GetValue(index));

        public static string GetTypedString(this IDataRecord record, int index) => ToText(record.GetValue(index));

        public static string GetTypedText(this IDataRecord record, int index) => ToText(record.GetValue(index));

        public static byte[] GetTypedBinary(this IDataRecord record, int index) => ToBinary(record.GetValue(index));

        #endregion

        #region Nullable values

        /// <summary>
        /// Checking IsNull before converting keeps a missing value away from converters that would
        /// throw on it.
        /// </summary>
        public static int? GetTypedNullableInt(this IDataRecord record, int index)
        {
            var value = record.GetValue(index);
            return IsNull(value) ? (int?)null : ToInt(value);
        }

        public static double? GetTypedNullableFloat(this IDataRecord record, int index)
        {
            var value = record.GetValue(index);
            return IsNull(value) ? (double?)null : ToFloat(value);
        }

        public static bool? GetTypedNullableBool(this IDataRecord record, int index)
        {
            var value = record.GetValue(index);
            return IsNull(value) ? (bool?)null : ToBool(value);
        }

        public static DateTime? GetTypedNullableDateTime(this IDataRecord record, int index)
        {
            var value = record.GetValue(index);
            return IsNull(value) ? (DateTime?)null : ToDateTime(value);
        }

        public static Guid? GetTypedNullableGuid(this IDataRecord record, int index)
        {
            var value = record.GetValue(index);
            return IsNull(value) ? (Guid?)null : ToGuid(value);
        }

        public static string GetTypedNullableString(this IDataRecord record, int index)
        {
            var value = record.GetValue(index);
            return IsNull(value) ? null : ToText(value);
        }

        public static string GetTypedNullableText(this IDataRecord record, int index)
        {
            var value = record.GetValue(index);
            return IsNull(value) ? null : ToText(value);
        }

        public static byte[] GetTypedNullableBinary(this IDataRecord record, int index)
        {
            var value = record.GetValue(index);
            return IsNull(value) ? null : ToBinary(value);
        }

        /// <summary>
        /// Parses the stored enum name (case is ignored); DBNull or an empty string gives null.
        /// </summary>
        public static TEnum? GetTypedNullableEnumFromString<TEnum>(this IDataRecord record, int index) where TEnum : struct
        {
            var value = record.GetValue(index);
            if (IsNull(value))
                return null;

            var text = ToText(value);
            if (string.IsNullOrWhiteSpace(text))
                return null;

            // Case is ignored and the name is trimmed, so " active " reads as a member named
            // Active. Enum.Parse also accepts a numeric string as the underlying value, and throws
            // ArgumentException for an unknown name.
            return (TEnum)Enum.Parse(typeof(TEnum), text.Trim(), true);
        }

        #endregion

        #region Safe values

        /// <summary>
        /// The safe readers replace only a missing value; a present value that can't be converted
        /// still throws.
        /// </summary>
        public static int GetTypedSafeInt(this IDataRecord record, int index) => GetTypedNullableInt(record, index) ?? 0;

        public static double GetTypedSafeFloat(this IDataRecord record, int index) => GetTypedNullableFloat(record, index) ?? 0;

        public static bool GetTypedSafeBool(this IDataRecord record, int index) => GetTypedNullableBool(record, index) ?? false;

        public static DateTime GetTypedSafeDateTime(this IDataRecord record, int index) => GetTypedNullableDateTime(record, index) ?? DateTime.MinValue;

        public static Guid GetTypedSafeGuid(this IDataRecord record, int index) => GetTypedNullableGuid(record, index) ?? Guid.Empty;

        public static string GetTypedSafeString(this IDataRecord record, int index) => GetTypedNullableString(record, index) ?? string.Empty;

        public static string GetTypedSafeText(this IDataRecord record, int index) => GetTypedNullableText(record, index) ?? string.Empty;

        public static byte[] GetTypedSafeBinary(this IDataRecord record, int index) => GetTypedNullableBinary(record, index) ?? new byte[0];

        #endregion

        #region By type kind

        /// <summary>
        /// The CLR type a value of the kind is read as; with nullable set, value types become
        /// Nullable.
        /// </summary>
        public static Type GetTypeKindType(ETypeKind kind, bool nullable)
        {
            Type type;
            // Kinds not listed fall back to string, the same fallback that ConvertValue and
            // GetTypedValue use, so the three methods stay in step.
            switch (kind)
            {
                case ETypeKind.Int:
                    type = typeof(int);
                    break;
                case ETypeKind.Float:
                    type = typeof(double);
                    break;
                case ETypeKind.Bool:
                    type = typeof(bool);
                    break;
                case ETypeKind.DateTime:
                    type = typeof(DateTime);
                    break;
                case ETypeKind.Guid:
                    type = typeof(Guid);
                    break;
                // Binary and string return directly: as reference types they can already hold
                // null, so the Nullable wrapping applies only to value types.
                case ETypeKind.Binary:
                    return typeof(byte[]);
                default:
                    return typeof(string);
            }

            // For example, (Int, true) gives int?, (Int, false) gives int, and (Binary, true)
            // gives byte[].
            return nullable ? typeof(Nullable<>).MakeGenericType(type) : type;
        }

        /// <summary>
        /// Reads the value as the kind's type; DBNull gives null.
        /// </summary>
        public static object GetTypedNullableValue(this IDataRecord record, int index, ETypeKind kind)
        {
            var value = record.GetValue(index);
            return IsNull(value) ? null : ConvertValue(value, kind);
        }

        /// <summary>
        /// Reads the value as the kind's type; DBNull gives the kind's safe empty value.
        /// </summary>
        public static object GetTypedValue(this IDataRecord record, int index, ETypeKind kind)
        {
            var value = record.GetValue(index);
            if (!IsNull(value))
                return ConvertValue(value, kind);

            // The defaults are boxed as the kind's own type, 0d rather than 0 for Float, so the
            // runtime type matches GetTypeKindType for that kind.
            switch (kind)
            {
                case ETypeKind.Int:
                    return 0;
                case ETypeKind.Float:
                    return 0d;
                case ETypeKind.Bool:
                    return false;
                case ETypeKind.DateTime:
                    return DateTime.MinValue;
                case ETypeKind.Guid:
                    return Guid.Empty;
                case ETypeKind.Binary:
                    return new byte[0];
                default:
                    return string.Empty;
            }
        }

        /// <summary>
        /// Uses the same kind-to-converter mapping as the typed readers and returns a boxed value
        /// of the non-nullable type GetTypeKindType reports.
        /// </summary>
        private static object ConvertValue(object value, ETypeKind kind)
        {
            switch (kind)
            {
                case ETypeKind.Int:
                    return ToInt(value);
                case ETypeKind.Float:
                    return ToFloat(value);
                case ETypeKind.Bool:
                    return ToBool(value);
                case ETypeKind.DateTime:
                    return ToDateTime(value);
                case ETypeKind.Guid:
                    return ToGuid(value);
                case ETypeKind.Binary:
                    return ToBinary(value);
                default:
                    return ToText(value);
            }
        }

        #endregion
    }
}
