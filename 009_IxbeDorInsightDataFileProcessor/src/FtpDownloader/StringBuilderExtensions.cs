/*
 * Fluent helpers that build a command-line style argument string. Each piece is separated from the
 * previous one by a single space, but nothing is prepended while the builder is still empty.
 * Values are wrapped in double quotes and appended as given.
 */
using System.Text;

namespace IxbeDor.Insight.DataFileProcessor.FtpDownloader
{
    internal static class StringBuilderExtensions
    {
        internal static StringBuilder AddIndent(this StringBuilder builder)
        {
            return builder.Length > 0 ? builder.Append(' ') : builder;
        }

        internal static StringBuilder AddOption(this StringBuilder builder, string option, string optionPrefix)
        {
            return builder.AddIndent().Append(optionPrefix).Append(option);
        }

        internal static StringBuilder AddValue(this StringBuilder builder, string value)
        {
            return builder.AddIndent().Append('"').Append(value).Append('"');
        }

        internal static StringBuilder SetOption(this StringBuilder builder, string option, string value,
            string optionPrefix)
        {
            // Example: SetOption("out", "a.txt", "--") on an empty builder gives --out "a.txt"; a
            // second call adds a leading space before its option.
            return builder.AddOption(option, optionPrefix).AddValue(value);
        }

        internal static StringBuilder SetExistingOption(this StringBuilder builder, string option, string value,
            string optionPrefix)
        {
            // A null or empty value drops the option too, so no flag is written without a value.
            return string.IsNullOrEmpty(value) ? builder : builder.AddOption(option, optionPrefix).AddValue(value);
        }
    }
}
