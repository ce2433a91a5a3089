using System;
using System.Text;

namespace IxbeDor.Insight.Common
{
    /// <summary>
    /// Helpers for building log and title texts.
    /// </summary>
    public static class StringBuilderExtensions
    {
        /// <summary>
        /// Appends the separator unless the builder is still empty, so items can be appended in a
        /// loop without a leading separator.
        /// </summary>
        public static StringBuilder AppendSeparator(this StringBuilder builder, string separator)
        {
            if (builder == null)
                throw new ArgumentNullException(nameof(builder));

            return builder.Length == 0 ? builder : builder.Append(separator);
        }

        /// <summary>
        /// Appends the text in double quotes; a null text gives "".
        /// </summary>
        public static StringBuilder AppendQuoted(this StringBuilder builder, string text)
        {
            if (builder == null)
                throw new ArgumentNullException(nameof(builder));

            return builder.Append('"').Append(text).Append('"');
        }

        /// <summary>
        /// Removes trailing white space (line breaks included).
        /// </summary>
        public static StringBuilder TrimEnd(this StringBuilder builder)
        {
            if (builder == null)
                throw new ArgumentNullException(nameof(builder));

            var length = builder.Length;
            while (length > 0 && char.IsWhiteSpace(builder[length - 1]))
                length--;

            builder.Length = length;
            return builder;
        }
    }
}
