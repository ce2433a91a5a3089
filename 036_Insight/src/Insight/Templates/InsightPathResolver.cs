/*
 * Maps URLs to physical paths through Server.MapPath and turns physical files under the /Insight/
 * folder back into /Insight/ URLs. The mapped root is captured once in the constructor, and
 * ResolveUrl computes relative paths against it.
 */
using System;
using System.Web;
using IxbeDor.Insight.Common.HttpUtils;

namespace Insight.Templates
{
    class InsightPathResolver : PathResolver
    {
        private readonly HttpContext context;
        private readonly Uri insightRootPath;

        public InsightPathResolver(HttpContext context)
        {
            this.context = context;
            insightRootPath = new Uri(RootPath, UriKind.Absolute);
        }

        private string RootPath
        {
            get { return context.Server.MapPath(@"/Insight/"); }
        }

        public override string ResolvePath(string url)
        {
            return context.Server.MapPath(url);
        }

        public string ResolveInsightPath(string url)
        {
            return context.Server.MapPath("/Insight/" + url);
        }

        public string ResolveUrl(string absolutePath)
        {
            var relative = MakeRelativeInsightPath(absolutePath);
            // The file's path relative to the mapped Insight root is appended to "/Insight/".
            // MakeRelativeUri produces forward slashes, so the result is a web path.
            return UrlHelper.CombineUrl("/Insight/", relative);
        }

        private string MakeRelativeInsightPath(string absolutePath)
        {
            var url = new Uri(absolutePath, UriKind.Absolute);
            return insightRootPath.MakeRelativeUri(url).OriginalString;
        }
    }
}
