using System;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;

namespace IxbeDor.Insight.Common.HttpUtils
{
    /// <summary>
    /// Expands wildcard file references in HTML: a script or link tag whose src/href names files
    /// with '*' (e.g. "Scripts/Common/*.js") becomes one copy of the tag for each file that matches
    /// in that folder (ordinal name order); other tags stay as they are.
    /// </summary>
    public class HtmlPathExpander
    {
        private static readonly Regex WildcardTag = new Regex(
            @"<(?<tag>script|link)\b[^>]*?\b(?:src|href)\s*=\s*(?<q>[""'])(?<url>[^""']*\*[^""']*)\k<q>[^>]*>(?:\s*</script>)?",
            RegexOptions.IgnoreCase | RegexOptions.Compiled);

        private readonly PathResolver resolver;

        public HtmlPathExpander(PathResolver resolver)
        {
            this.resolver = resolver;
        }

        public string Expand(string html)
        {
            return WildcardTag.Replace(html, ExpandTag);
        }

        private string ExpandTag(Match match)
        {
            var url = match.Groups["url"].Value;
            var slash = url.LastIndexOf('/');
            var folderUrl = slash < 0 ? "" : url.Substring(0, slash + 1);
            var pattern = url.Substring(slash + 1);
            var folder = resolver.ResolvePath(folderUrl == "" ? "." : folderUrl);
            if (!Directory.Exists(folder))
                return string.Empty;

            var result = new StringBuilder();
            foreach (var file in Directory.GetFiles(folder, pattern).Select(Path.GetFileName).OrderBy(name => name, StringComparer.Ordinal))
                result.AppendLine(match.Value.Replace(url, folderUrl + file));
            return result.ToString();
        }
    }
}
