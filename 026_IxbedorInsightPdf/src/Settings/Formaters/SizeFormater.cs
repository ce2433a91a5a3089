/*
 * Writes a Size as width and height separated by a space in invariant culture, for example 200.5
 * 100; any other value gives empty text, which GetSettings omits.
 */
using System.Windows;

namespace Ixbedor.Insight.Pdf.Settings.Formaters
{
    [ExternalTypeFormater(typeof(Size))]
    internal class SizeFormater : ISettingValueFormater
    {
        public string Format(object obj)
        {
            if (obj is Size size)
                return Format(size);

            return string.Empty;
        }

        private static string Format(Size size)
        {
            return System.FormattableString.Invariant($"{size.Width} {size.Height}");
        }
    }
}
