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
            if (formatType != typeof(ICustomFormatter))
            {
                return null;
            }

            return this.formatter;
        }

        private class JavascriptFormatter : ICustomFormatter
        {
            /// <inheritdoc/>
            public string Format(string format, object arg, IFormatProvider formatProvider)
            {
                if (arg == null)
                {
                    return "null";
                }

                if (arg is bool b)
                {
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
                        return $"'{arg}'";
                    }
                }

                // Formattable types   
                if (arg is IFormattable formattable)
                {
                    return formattable.ToString(format, CultureInfo.InvariantCulture);
                }

                return arg.ToString();
            }
        }
    }
}
