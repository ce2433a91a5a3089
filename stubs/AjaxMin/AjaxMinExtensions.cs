// Stand-in for Microsoft.Ajax.Utilities.AjaxMinExtensions (AjaxMin): the string extensions 036 calls.
using System.Globalization;

namespace Microsoft.Ajax.Utilities
{
    public static class AjaxMinExtensions
    {
        /// <summary>string.Format with the invariant culture.</summary>
        public static string FormatInvariant(this string format, params object[] args)
        {
            return string.Format(CultureInfo.InvariantCulture, format, args);
        }

        public static bool IsNullOrWhiteSpace(this string text)
        {
            return string.IsNullOrWhiteSpace(text);
        }

        /// <summary>The text, or defaultValue when the text is null, empty or white space.</summary>
        public static string IfNullOrWhiteSpace(this string text, string defaultValue)
        {
            return string.IsNullOrWhiteSpace(text) ? defaultValue : text;
        }
    }
}
