/*
 * Converts one part of a CSS unicode-range into PDFlib range text: a single code point, a wildcard
 * range or an explicit range. Each class has a static IsMatch test and converts its stored part in
 * ToPdf.
 */
using System.Linq;
using System.Text.RegularExpressions;

namespace Ixbedor.Insight.Pdf
{
    internal abstract class RangePart
    {
        protected readonly string css;

        public abstract string ToPdf();

        protected RangePart(string css)
        {
            this.css = css;
        }
    }


    internal class SingleCodePoint : RangePart
    {
        /// <summary>
        /// Anchored only at the end and without '?', so wildcard parts never match here.
        /// </summary>
        private static readonly Regex Test = new Regex(@"(U\+)([0-9a-f]{1,6})\z", RegexOptions.IgnoreCase);

        public static bool IsMatch(string part)
        {
            return Test.IsMatch(part);
        }

        public SingleCodePoint(string css) : base(css) { }

        /// <summary>
        /// A single code point is already valid PDFlib text: U+20AC stays U+20AC.
        /// </summary>
        public override string ToPdf() => css;
    }

    internal class WildcardRange : RangePart
    {
        public static readonly Regex Test = new Regex(@"(U\+)([0-9a-f?]{1,6})\z", RegexOptions.IgnoreCase);

        public static bool IsMatch(string part)
        {
            // Test alone also accepts plain code points; requiring at least one '?' keeps those
            // out.
            return Test.IsMatch(part) && GetWildcardCount(part) > 0;
        }

        /// <summary>
        /// Находит число подстановочных символов
        /// </summary>
        /// <param name="part">текст для анализа</param>
        /// <returns>количество подстановочных символов</returns>
        public static int GetWildcardCount(string part)
        {
            // Counts the run of '?'; any character after a '?' gives 0, so U+4?? gives 2 and U+4?1
            // gives 0.
            int count = 0;

            foreach (var latter in part)
                if (latter == '?')
                    count++;
                else if (count > 0)
                    return 0;

            return count;
        }

        private static string GetFullUnicode(string numberPart, string iterationPart)
        {
            return "U+" + numberPart + iterationPart;
        }

        public WildcardRange(string css) : base(css) { }

        public override string ToPdf()
        {
            var wildcardCount = GetWildcardCount(css);
            string numberPart = Test.Match(css).Groups[2].Value;

            // Strips the wildcards, then fills them with 0s for the low bound and Fs for the high
            // one: U+4?? becomes U+400-U+4FF.
            numberPart = numberPart.Substring(0, numberPart.Length - wildcardCount);

            string minIterationPart = string.Join("", Enumerable.Repeat("0", wildcardCount));
            string maxIterationPart = string.Join("", Enumerable.Repeat("F", wildcardCount));

            return $"{GetFullUnicode(numberPart, minIterationPart)}-{GetFullUnicode(numberPart, maxIterationPart)}";
        }
    }

    internal class UnicodeSymbolRange : RangePart
    {
        private static readonly Regex Test = new Regex(@"(U\+)([0-9a-f]{1,6})-([0-9a-f]{1,6})\z", RegexOptions.IgnoreCase);

        public static bool IsMatch(string part) => Test.IsMatch(part);

        public UnicodeSymbolRange(string css) : base(css) { }

        public override string ToPdf()
        {
            var from = Test.Match(css).Groups[2];
            // The second bound gets its own U+ prefix: U+0400-04FF becomes U+0400-U+04FF.
            var to = Test.Match(css).Groups[3];

            return $"U+{from}-U+{to}";
        }
    }
}
