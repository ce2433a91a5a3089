/*
 * An immutable pair of a URL path and its query string, split at "?" and rejoined with it. Parse
 * and ToString round-trip except when the query is empty: "/x?" parses to Path "/x" and Query "",
 * and Join then drops the "?" to give "/x".
 */
using System;
using Newtonsoft.Json;

namespace IxbeDor.Insight.Common.HttpUtils
{
	public class RelativeUrl
	{
		private const string QuerySep = "?";

		public RelativeUrl(string path, string query)
		{
			Path = path;
			Query = query;
		}

		public string Path { get; }
		public string Query { get; }

		public override string ToString()
		{
			return Join(Path, Query);
		}

		public static string Join(string path, string query)
		{
			// A null or empty query yields the path alone. For example, "a" with null gives "a",
			// while "a" with "b=1" gives "a?b=1".
			if (!string.IsNullOrEmpty(query)) return path + QuerySep + query;

			return path;
		}

		public static RelativeUrl Parse(string url)
		{
			// Splits at the first "?", so "/a?b?c" gives Path "/a" and Query "b?c"; a null url
			// throws.
			var queryMarkIdx = url.IndexOf(QuerySep, StringComparison.OrdinalIgnoreCase);
			if (queryMarkIdx < 0) return new RelativeUrl(url, null);

			return new RelativeUrl(url.Substring(0, queryMarkIdx), url.Substring(queryMarkIdx + 1));
		}
	}
}
