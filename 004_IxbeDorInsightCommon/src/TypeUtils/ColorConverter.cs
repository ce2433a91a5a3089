/*
 * Converts color strings (rgb/rgba lists, HTML hex codes or known names) to WPF Color values, and
 * colors back to a CSS-style rgba string. Names with the customColor_ prefix bypass parsing and
 * pass through unchanged.
 */
using System;
using System.Globalization;
using System.Windows.Media;
using System.Linq;

namespace IxbeDor.Insight.Common.TypeUtils
{
    public static class ColorConverter
    {
        private static readonly char[] RGBATrimed = "rgbaRGBA() ".ToCharArray();

        public static bool IsCustomNamedColor(string color)
        {
            return color?.StartsWith("customColor_") ?? false;
        }

        public static string GetCustomColorName(string color)
        {
            // Expects the prefix to be present, which IsCustomNamedColor checks; null gives an
            // empty string.
            return color?.Substring("customColor_".Length) ?? String.Empty;
        }

        public static string GetHtmlColor(string stringColor)
        {
            if (IsCustomNamedColor(stringColor)) return stringColor;

            var color = GetColor(stringColor);

            return GetHtmlColor(color);
        }

        public static string GetHtmlColor(this Color color)
        {
            // Alpha becomes a 0..1 fraction formatted in invariant culture; for example, A = 127
            // gives "rgba(255, 0, 0, 0.4980392156862745)".
            return $"rgba({color.R}, {color.G}, {color.B}, {(color.A / 255d).ToString(CultureInfo.InvariantCulture)})";
        }

        #region Convert string (#FFffff, Red etc) to Media.Color
        public static Color GetColor(this string color)
        {
            var parsedRGBA = FromRGBA(color);
            
            // A string that is not a 3- or 4-part list falls through to ColorTranslator.FromHtml
            // with the original text.
            var drawingColor = parsedRGBA ?? System.Drawing.ColorTranslator.FromHtml(color);
            return Color.FromArgb(drawingColor.A, drawingColor.R, drawingColor.G, drawingColor.B);
        }

        private static System.Drawing.Color? FromRGBA(string color)
        {
            // Strips the listed letters, parentheses and spaces from both ends, so "rgba(255, 0,
            // 0, 0.5)" becomes "255, 0, 0, 0.5"; int.Parse tolerates the space left after each
            // comma.
            var strings = color.Trim(RGBATrimed).Split(',');
            if (strings.Length != 3 && strings.Length != 4) return null;

            var channels = strings.Take(3).Select(s => int.Parse(s, CultureInfo.InvariantCulture)).ToArray();
            var result = System.Drawing.Color.FromArgb(channels[0], channels[1], channels[2]);

            if (strings.Length == 3) return result;

            // Opacity is a 0..1 fraction scaled to 0..255 and truncated, so 0.5 gives 127.5 and
            // then 127.
            var opacity = decimal.Parse(strings[3], CultureInfo.InvariantCulture) * 255;
            return System.Drawing.Color.FromArgb(decimal.ToInt32(opacity), result);
        }
        #endregion
    }
}
