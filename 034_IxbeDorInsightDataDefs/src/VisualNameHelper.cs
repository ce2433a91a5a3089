/*
 * Turns a category string into a visual name. It first looks the category up in a table, built
 * once on first use by scanning this assembly's types for DocumentSerializationAttribute and
 * DisplayNameAttribute. Categories missing from the table fall back to word splitting. The Lazy
 * wrapper runs the scan a single time, even when several threads call at once.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Reflection;
using System.Text;
using IxbeDor.Insight.DataDefs.DAL;

namespace IxbeDor.Insight.DataDefs
{
    /// <summary>
    /// Names of document categories as users see them: the DisplayName of the document class
    /// stored under the category, else the category split into words ("DataSourceTable" gives
    /// "Data source table").
    /// </summary>
    public static class VisualNameHelper
    {
        private static readonly Lazy<Dictionary<string, string>> CategoryNames =
            new Lazy<Dictionary<string, string>>(CollectCategoryNames);

        public static string GetDocumentCategoryVisualName(string category)
        {
            // Null or empty input gives an empty string, not null.
            if (string.IsNullOrEmpty(category))
                return string.Empty;
            string name;
            // The lookup is ordinal, so "datasourcetable" does not match a "DataSourceTable" entry
            // and falls through to word splitting.
            return CategoryNames.Value.TryGetValue(category, out name) ? name : SplitWords(category);
        }

        private static Dictionary<string, string> CollectCategoryNames()
        {
            var result = new Dictionary<string, string>(StringComparer.Ordinal);
            Type[] types;
            try
            {
                types = typeof(VisualNameHelper).Assembly.GetTypes();
            }
            catch (ReflectionTypeLoadException e)
            {
                // If some types fail to load, the loaded ones are still scanned; the failed ones
                // appear as null in e.Types and are filtered out.
                types = e.Types.Where(type => type != null).ToArray();
            }
            foreach (var type in types)
            {
                var serialization = type.GetCustomAttribute<DocumentSerializationAttribute>(false);
                // Among types sharing a category, the first one scanned that has a non-empty
                // DisplayName supplies the name. A type without one adds nothing, so a later type
                // can still claim that category. Scan order is whatever GetTypes returns.
                if (serialization == null || string.IsNullOrEmpty(serialization.Category) || result.ContainsKey(serialization.Category))
                    continue;
                var displayName = type.GetCustomAttribute<DisplayNameAttribute>(false);
                if (displayName != null && !string.IsNullOrEmpty(displayName.DisplayName))
                    result.Add(serialization.Category, displayName.DisplayName);
            }
            return result;
        }

        private static string SplitWords(string category)
        {
            var builder = new StringBuilder();
            for (var i = 0; i < category.Length; i++)
            {
                var c = category[i];
                // An upper-case letter starts a word when the letter before it is lower-case or
                // the letter after it is. "XMLData" keeps "XML" together and splits before D,
                // giving "XML data". Only the first character keeps its case.
                var startsWord = i > 0 && char.IsUpper(c) &&
                                 (char.IsLower(category[i - 1]) || (i + 1 < category.Length && char.IsLower(category[i + 1])));
                if (startsWord)
                    builder.Append(' ').Append(char.ToLowerInvariant(c));
                else
                    builder.Append(c);
            }
            return builder.ToString();
        }
    }
}
