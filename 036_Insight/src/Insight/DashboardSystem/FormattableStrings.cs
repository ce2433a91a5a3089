using System;

namespace Insight.DashboardSystem
{
    /// <summary>
    /// Extends the functionality of the <see cref="System.Runtime.CompilerServices.FormattableStringFactory"/> class.
    /// </summary>
    public static class FormattableStrings
    {
        /// <summary>
        /// Converts a <see cref="FormattableString"/> to a JavaScript string.
        /// </summary>
        /// <param name="formattable">The formattable to convert to JavaScript.</param>
        /// <returns>The JavaScript string representation of the formattable.</returns>
        /// <remarks>
        /// Strings, enums and GUIDs are wrapped in single quotes.
        /// Formatting modifiers are passed to formattable values; the 'json' option forces strings, 
        /// enums and GUIDs to be emitted as-is.
        /// </remarks>
        public static string Javascript(FormattableString formattable)
        {
            // Each interpolation hole is formatted by JavascriptProvider's formatter, but the
            // literal text of the template is passed through unchanged and is never escaped.
            return formattable.ToString(new JavascriptProvider());
        }
    }
}
