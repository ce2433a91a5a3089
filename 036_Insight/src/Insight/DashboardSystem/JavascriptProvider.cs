/*
 * Supplies the custom formatter that FormattableString asks for, turning each interpolated
 * argument into JavaScript: null and booleans as literals, strings, enums and GUIDs escaped and
 * single-quoted unless the format is "json", IFormattable values in invariant culture, anything
 * else via ToString.
 */
using System;
using System.Globalization;

namespace Insight.DashboardSystem
{
    /// <summary>
    /// FormattableString provider converting the argument to its JavaScript representation.
    /// </summary>
    internal class JavascriptProvider : IFormatProvider
    {
        private readonly JavascriptFormatter formatter = new JavascriptFormatter();

        public object GetFormat(Type formatType)
        {
            // Answers only for ICustomFormatter; null lets other format requests fall back to
            // default handling.
            if (formatType != typeof(ICustomFormatter))
            {
                return null;
            }

            return this.formatter;
        }

        private class JavascriptFormatter : ICustomFormatter
        {
            private static string EscapeJavascriptString(string value)
            {
                // Backslashes are doubled first so those added by later replacements stay single;
                // "</script>" becomes "\x3C/script>".
                return value
                    .Replace("\\", "\\\\")
                    .Replace("'", "\\'")
                    .Replace("\"", "\\\"")
                    .Replace("\r", "\\r")
                    .Replace("\n", "\\n")
                    .Replace("\u2028", "\\u2028")
                    .Replace("\u2029", "\\u2029")
                    .Replace("<", "\\x3C");
            }

            /// <inheritdoc/>
            public string Format(string format, object arg, IFormatProvider formatProvider)
            {
                if (arg == null)
                {
                    return "null";
                }

                if (arg is bool b)
                {
                    // bool.ToString gives "True" or "False", which JavaScript does not accept.
                    return b.ToString().ToLower();
                }
                
                if (arg is string || arg is Enum || arg is Guid)
                {
                    if (format == "json")
                    {
                        return arg.ToString();
                    }
                    else
                    {
                        return $"'{EscapeJavascriptString(arg.ToString())}'";
                    }
                }

                // Formattable types   
                if (arg is IFormattable formattable)
                {
                    // Invariant culture keeps 1.5 as "1.5" where the current culture might write
                    // "1,5".
                    return formattable.ToString(format, CultureInfo.InvariantCulture);
                }

                return arg.ToString();
            }
        }
    }
}
