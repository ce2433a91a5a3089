using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using IxbeDor.Insight.DataDefs.Query2;

namespace IxbeDor.Insight.InsightDataBaseManager.Authentication
{
    /// <summary>
    /// Substitutes parameter values into query text as quoted, escaped string literals.
    /// </summary>
    public static class QueryParser
    {
        public static string Parse(string query, IEnumerable<KeyValuePair<string, List<string>>> parameters)
        {
            foreach (var parameter in parameters)
            {
                if (parameter.Value != null)
                {
                    // memberOf fills the list placeholder with all values; its own placeholder
                    // below still gets only the first value.
                    if (parameter.Key == "memberOf")
                    {
                        query = InsertMemberListToQuery(query, parameter.Value);
                    }
                    string paramName = QueryUtils.GetParameterName(parameter.Key);
                    if (query.Contains(paramName))
                    {
                        string quotedValue = String.Format("'{0}'", EscapeQueryParameter(parameter.Value.FirstOrDefault()));
                        // The quoted form is tried first in the alternation so an already quoted
                        // placeholder is replaced whole rather than quoted twice. Any other string
                        // literal, including values substituted earlier, is matched next and kept as is.
                        string pattern = "(?<q>" + Regex.Escape(String.Format("'{0}'", paramName)) + ")|'(?:[^']|'')*'|(?<q>" + Regex.Escape(paramName) + ")";
                        // A match evaluator is used so "$" in the value is not read as a
                        // substitution pattern.
                        query = Regex.Replace(query, pattern, m => m.Groups["q"].Success ? quotedValue : m.Value);
                    }
                }
            }
            return query;
        }

        public static string InsertMemberListToQuery(string query, IEnumerable<string> parameter)
        {
            var memberOfListParam = QueryUtils.GetParameterName("memberOfList");
            // Quoted form is matched first for the same reason, and other string literals are kept
            // as is: each value is quoted separately and joined with commas, e.g. a, b becomes 'a', 'b'.
            var quotedMembers = String.Join(", ", parameter.Select(s => String.Format("'{0}'", EscapeQueryParameter(s))));
            string pattern = "(?<q>" + Regex.Escape(String.Format("'{0}'", memberOfListParam)) + ")|'(?:[^']|'')*'|(?<q>" + Regex.Escape(memberOfListParam) + ")";
            return Regex.Replace(query, pattern, m => m.Groups["q"].Success ? quotedMembers : m.Value);
        }

        public static string EscapeQueryParameter(string value)
        {
            // Doubles single quotes for SQL string literals, e.g. O'Neil becomes O''Neil; null
            // gives an empty string.
            return string.IsNullOrEmpty(value) ? string.Empty : value.Replace("'", "''");
        }
    }
}
