/*
 * Parses a CSS unicode-range value into parts and joins each part's ToPdf text, upper-cased and
 * separated by spaces.
 */
using System;
using System.Linq;

namespace Ixbedor.Insight.Pdf
{
    public class UnicodeRange
    {
        private readonly RangePart[] _parts;

        private UnicodeRange(RangePart[] parts)
        {
            _parts = parts;
        }

        /// <summary>
        /// Null gives an empty range. Otherwise the text is split on commas, each piece is trimmed
        /// and tried against the single code point, wildcard and span forms in that order, and
        /// pieces that none of them accepts are dropped.
        /// </summary>
        public static UnicodeRange ParseCss(string cssRange)
        {
            if (cssRange == null)
                return new UnicodeRange(new RangePart[] {});
            return new UnicodeRange(cssRange
                .Split(new[] {","}, StringSplitOptions.RemoveEmptyEntries)
                .Select(part => part.Trim())
                .Select(CreateRange)
                .Where(r => r != null)
                .ToArray());
        }

        public static string ToPdfRange(string cssRange)
        {
            return ParseCss(cssRange).ToPdf();
        }

        private static RangePart CreateRange(string css)
        {
            if (SingleCodePoint.IsMatch(css))
                return new SingleCodePoint(css);
            if (WildcardRange.IsMatch(css))
                return new WildcardRange(css);
            if (UnicodeSymbolRange.IsMatch(css))
                return new UnicodeSymbolRange(css);
            return null;
        }

        public string ToPdf()
        {
            return string.Join(" ", _parts.Select(p => p.ToPdf().ToUpper()));
        }
    }
}
