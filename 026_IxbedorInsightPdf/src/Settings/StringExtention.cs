/*
 * String helpers that treat null and empty alike while whitespace counts as content; IsNotEmpty
 * decides which options GetSettings writes.
 */
namespace Ixbedor.Insight.Pdf.Settings
{
    public static class StringExtention
    {
        public static string DefaultIfEmpty(this string str, string def)
        {
            if (string.IsNullOrEmpty(str))
                return def;
            return str;
        }

        public static bool IsNotEmpty(this string str)
        {
            return !string.IsNullOrEmpty(str);
        }
    }
}
