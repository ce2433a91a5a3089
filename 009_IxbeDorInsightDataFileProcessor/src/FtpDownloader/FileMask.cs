/*
 * Matches file names against wildcard masks by turning each mask into an anchored,
 * case-insensitive regex, cached per mask in a process-wide dictionary guarded by a lock.
 */
using System.Collections.Generic;
using System.Text.RegularExpressions;
using System.Text;
using System;

namespace IxbeDor.Insight.DataFileProcessor.FtpDownloader
{
    public static class FileMask
    {
        private static readonly IDictionary<string, Regex> Patterns = new Dictionary<string, Regex>(StringComparer.InvariantCultureIgnoreCase);

        private static readonly object Lock = new object();

        private const RegexOptions Options = RegexOptions.IgnoreCase | RegexOptions.Compiled | RegexOptions.Singleline | RegexOptions.CultureInvariant;

        private static Regex CreateRegex(string mask)
        {
            // Dots are escaped before "*" becomes ".*", so the dot that replacement adds is not
            // escaped again; "data?.*" becomes "^data.[.].*$".
            var pattern = new StringBuilder(mask)
                .Insert(0, '^')
                .Replace(".", "[.]")
                .Replace("*", ".*")
                .Replace("?", ".")
                .Append('$');

            return new Regex(pattern.ToString(), Options);
        }

        private static Regex GetRegex(string mask)
        {
            Regex regex;

            lock (Lock)
            {
                if (!Patterns.TryGetValue(mask, out regex))
                    Patterns[mask] = regex = CreateRegex(mask);
            }

            return regex;
        }

        public static bool IsMatches(string mask, string fileName)
        {
            // A null, empty or whitespace mask matches every name.
            return string.IsNullOrWhiteSpace(mask) || GetRegex(mask).IsMatch(fileName);
        }
    }
}
