using System;
using System.Collections.Generic;
using System.Linq;

namespace IxbeDor.Insight.Storage.Repository
{
    /// <summary>
    /// Helpers for the names of dimension items.
    /// </summary>
    internal static class ItemUtils
    {
        /// <summary>
        /// Returns baseName when no existing name equals it, otherwise baseName with the first free
        /// number appended (Name, Name1, Name2 ...).
        /// </summary>
        public static string GetName(IEnumerable<string> existingNames, string baseName, bool ignoreCase)
        {
            var comparer = ignoreCase ? StringComparer.OrdinalIgnoreCase : StringComparer.Ordinal;
            var names = new HashSet<string>(existingNames.Where(name => name != null), comparer);
            string result = baseName;
            for (int i = 1; names.Contains(result); i++)
            {
                result = baseName + i;
            }
            return result;
        }
    }
}
