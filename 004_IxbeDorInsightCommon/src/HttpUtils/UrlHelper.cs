/*
 * Static helpers for joining, splitting and testing URL strings, plus copying a header from a
 * WebResponse into an ASP.NET HttpResponse. The list overloads of CombineUrl fold pairwise joins.
 * AppendHeader passes the copied value through EscapeHeader before writing it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Text.RegularExpressions;
using System.Web;
using System.Web.UI;

namespace IxbeDor.Insight.Common.HttpUtils
{
	public static class UrlHelper
	{
		private const char UrlPathDelimiter = '/';

		private static readonly char[] SplitSetting = {UrlPathDelimiter};

		private static readonly Regex TemplateUrlParam = new Regex(@"\{\S+\}", RegexOptions.Compiled);

		/// <summary>
		/// Joins the two strings with exactly one "/" at the seam, since every trailing slash of
		/// url and every leading slash of part is trimmed: "a//" and "/b" give "a/b". A null url
		/// returns part untouched, and a null part throws.
		/// </summary>
		public static string CombineUrl(string url, string part)
		{
			if (url == null) return part;

			return url.TrimEnd(UrlPathDelimiter) + UrlPathDelimiter + part.TrimStart(UrlPathDelimiter);
		}

		public static string CombineUrl(string url, IEnumerable<string> parts)
		{
			// Folds the parts left to right, starting from url. With a null url, the first part is
			// taken as is without trimming. An empty parts list returns url itself, which is null
			// for the parts-only overload.
			return parts.Aggregate(url, CombineUrl);
		}

		public static string CombineUrl(IEnumerable<string> parts)
		{
			return CombineUrl(null, parts);
		}

		public static string[] SplitUrl(string url)
		{
			// Empty entries are kept, so "/a/b/" splits into "", "a", "b" and "".
			return url.Split(SplitSetting, StringSplitOptions.None);
		}

		public static bool IsAbsolute(string url)
		{
			url = TemplateUrlParam.Replace(url, string.Empty);
			// Input that is not a well-formed relative or absolute URI throws ArgumentException
			// here instead of returning false.
			if (!Uri.IsWellFormedUriString(url, UriKind.RelativeOrAbsolute)) throw new ArgumentException(string.Format("'{0}' is not uri", url), "url");
			Uri uri;
			return Uri.TryCreate(url, UriKind.Absolute, out uri);
		}

		public static void AppendHeader(this HttpResponse contextResponse, WebResponse webResponse, string name)
		{
			var header = EscapeHeader(webResponse.Headers[name]);
			contextResponse.AppendHeader(name, header);
		}

		public static string EscapeHeader(this string val)
		{
			// Strips raw CR and LF and their percent-encoded forms in both hex cases. This keeps
			// the copied value from carrying a line break into the response headers.
			return val.Replace("\r", string.Empty).Replace("%0d", string.Empty).Replace("%0D", string.Empty).Replace("\n", string.Empty)
				.Replace("%0a", string.Empty).Replace("%0A", string.Empty);
		}
	}
}
