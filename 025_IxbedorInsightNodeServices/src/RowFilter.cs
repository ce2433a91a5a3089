/*
 * Turns a raw cell value into an object of the kind a MetadataType describes. Convert is the entry
 * point for any object: it sends strings and nulls to Parse and every other value to
 * ValueConverter. Parse sends null or empty text to ParseEmptyString, which picks an empty value
 * by kind. Non-empty text is parsed by kind through ValueParser, and String and Text values are
 * cut to the type's length. Binary can only come from empty text; non-empty Binary text is not
 * supported.
 */
namespace Ixbedor.Insight.Node.Services {
    using System;
    using IxbeDor.Insight.Common;
    using IxbeDor.Insight.DataProcessing;

    internal static class RowFilter {
        /// <summary>
        /// Empty input becomes String.Empty for text kinds, null or a zero-length array for binary,
        /// and null for any other nullable kind. A non-nullable kind with no empty value throws.
        /// </summary>
        private static Object ParseEmptyString(MetadataType type) {
            if (type == null) {
                throw new ArgumentNullException("type");
            }

            switch (type.Kind) {
                case ETypeKind.String:
                case ETypeKind.Text:
                    return String.Empty;
                case ETypeKind.Binary:
                    return type.IsNullable ? default(Object) : new Byte[0];
                default:
                    if (type.IsNullable) {
                        return null;
                    } else {
                        throw new InvalidOperationException(String.Format("Can not parse null or empty string to a non-nullable {0}", type));
                    }
            }
        }

        public static Object Parse(MetadataType type, String value, IFormatProvider format = null) {
            if (type == null) {
                throw new ArgumentNullException("type");
            }

            if (String.IsNullOrEmpty(value)) {
                return ParseEmptyString(type);
            }

            String s;
            switch (type.Kind) {
                case ETypeKind.Bool:
                    Boolean? b = ValueParser.ParseBoolean(value, format);
                    return b.Value;
                case ETypeKind.DateTime:
                    DateTime? dt = ValueParser.ParseDateTime(value, format);
                    return dt.Value;
                case ETypeKind.Float:
                    Double? d = ValueParser.ParseDouble(value, format);
                    return d.Value;
                case ETypeKind.Guid:
                    Guid? g = ValueParser.ParseGuid(value);
                    return g.Value;
                case ETypeKind.Int:
                    Int32? i = ValueParser.ParseInt32(value, format);
                    return i.Value;
                case ETypeKind.String:
                case ETypeKind.Text:
                    s = value ?? String.Empty;
                    // A set Length caps the text: with Length 5, "abcdefg" becomes "abcde", while
                    // "abc" or an unset Length keeps the string whole.
                    return type.Length.HasValue && s.Length > type.Length.GetValueOrDefault()
                            ? s.Substring(0, (Int32)type.Length)
                            : s;
                case ETypeKind.Binary:
                default:
                    throw new NotSupportedException(String.Format("Type {0} does not supported.", type));
            }
        }
        public static Object Convert(MetadataType type, Object value, IFormatProvider format = null) {
            if (type == null) {
                throw new ArgumentNullException("type");
            }

            // Null is rejected for every non-nullable type, even String or Text, where Parse alone
            // would have returned String.Empty.
            if (value == null && type.IsNullable == false) {
                throw new InvalidOperationException("value == null && !type.IsNullable");
            }

            String s = value as String;
            // A null that passes the check is parsed as empty text. A nullable String column
            // therefore gets String.Empty, not null, while a nullable Int gets null.
            if (s != null || value == null) {
                return Parse(type, s, format);
            } else {
                return ValueConverter.ConvertValue(value, type.Kind, format);
            }
        }
    }
}
