/*
 * Serves a localized JavaScript resource file for requests whose file name matches Resources.js or
 * Resources_<locale>.js. Process pulls out the locale and has ResourcesManager build the script
 * from the resource files. It wraps the result in a HandlerResult. ProcessRequest writes the text
 * and marks the response publicly cacheable, with an ETag tied to the source files.
 */
using System.Net;
using System.Text.RegularExpressions;
using System.Web;
using System.Web.Script.Serialization;

namespace Insight.DashboardSystem.Handlers
{
    public class ResourceFileHttpHandler : IHttpHandler
    {
        /// <summary>
        /// "Resources_de-at.js" yields locale "de-at", while "Resources.js" yields an empty locale.
        /// The pattern is not anchored, so Match finds it anywhere within the file name.
        /// </summary>
        private static readonly Regex FileMask = new Regex(@"Resources(_(?<locale>[a-z]{2}(-[a-z]{2,4})?))?.js", RegexOptions.Compiled | RegexOptions.IgnoreCase);
        
        #region Implementation of IHttpHandler
        public void ProcessRequest(HttpContext context)
        {
            var result = Process(context);
            // On NotFound nothing is written; only the status and content type are set.
            if (result.Status == HttpStatusCode.OK)
            {
                context.Response.Write(result.Result.Text);
                SetCacheable(context, result.Result.Files);
            }

            context.Response.StatusCode = (int)result.Status;
            context.Response.ContentType = "text/javascript; charset=UTF-8";
        }

        private static void SetCacheable(HttpContext context, string[] files)
        {
            // The ETag is built from the resource files, and cached output depends on them.
            // IgnoreParams stops query strings from creating separate cache variants.
            context.Response.AddFileDependencies(files);
            var cache = context.Response.Cache;
            cache.SetCacheability(HttpCacheability.Public);
            cache.SetETagFromFileDependencies();
            cache.VaryByParams.IgnoreParams = true;
        }

        private static HandlerResult<ResourceFile> Process(HttpContext context)
        {
            var reqPath = System.IO.Path.GetFileName(context.Request.Url.LocalPath);
            var match = FileMask.Match(reqPath);
            if (!match.Success)
                return new HandlerResult<ResourceFile>(HttpStatusCode.NotFound);

            var locale = match.Groups["locale"].Value;
            
            var resourcesPath = DashboardProvider.GetInsightResourcesPath(null);
            // A new ResourcesManager is built for each request, so supported locales and files are
            // read again every time the handler runs.
            var resProvider = new ResourcesManager(resourcesPath);

            var result = resProvider.GetResource(locale);
            return new HandlerResult<ResourceFile>(HttpStatusCode.OK, result);
        }

        bool IHttpHandler.IsReusable => true;
        #endregion
    }

    /// <summary>
    /// Pairs an HTTP status with an optional payload; the status-only constructor leaves Result at
    /// default(T), null for reference types.
    /// </summary>
    public class HandlerResult<T>
    {
        public HandlerResult(T result):this(HttpStatusCode.OK, result)
        {
        }

        public HandlerResult(HttpStatusCode status) : this(status, default(T))
        {
        }
        public HandlerResult(HttpStatusCode status, T result)
        {
            Status = status;
            Result = result;
        }

        public HttpStatusCode Status { get; private set; }

        public T Result { get; private set; }
    }
}
