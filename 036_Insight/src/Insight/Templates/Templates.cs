/*
 * Assembles HTML page fragments from template files under ../Templates. WriteFile reads a file,
 * optionally prefixed by the output of another Templates method named by parentFunction. Only the
 * outermost call on a thread runs HtmlPathExpander over the combined text, and a thread-local
 * depth kept by FunctionRecursiveGuard separates nested calls from the outermost one. Locales
 * returns a response-substitution callback that fills the {locale} placeholder in locales.html at
 * write time.
 */
using System;
using System.IO;
using System.Text.RegularExpressions;
using System.Threading;
using System.Web;
using Insight.DashboardSystem;
using IxbeDor.Insight.Common.HttpUtils;
using Microsoft.Ajax.Utilities;

namespace Insight.Templates
{
	public static class Templates
	{
		/// <summary>
		/// When set, it replaces the per-call AspNetPathResolver, and it is shared by all threads.
		/// </summary>
		public static PathResolver Resolver = null;
		private static readonly ThreadLocal<int> RecursiveLevel = new ThreadLocal<int>(() => 0);

		class AspNetPathResolver : PathResolver
		{
			private readonly HttpContext context;

			public AspNetPathResolver(HttpContext context)
			{
				this.context = context;
			}

			public override string ResolvePath(string url)
			{
				return context.Server.MapPath(url);
			}
		}

		/// <summary>
		/// Raises the depth when built and lowers it on Dispose; the using block in WriteFile keeps
		/// the count balanced even when reading a file throws.
		/// </summary>
		class FunctionRecursiveGuard : IDisposable
		{
			private readonly ThreadLocal<int> recursiveLevel;

			public FunctionRecursiveGuard(ThreadLocal<int> recursiveLevel)
			{
				this.recursiveLevel = recursiveLevel;
				this.recursiveLevel.Value++;
			}

			public bool IsTop
			{
				get { return recursiveLevel.Value == 1; }
			}

			public void Dispose()
			{
				recursiveLevel.Value--;
			}
		}

        public static string WriteFile(HttpContext context, string filename, string parentFunction = null)
        {
			var resolver = Resolver ?? new AspNetPathResolver(context);
			using (var guard = new FunctionRecursiveGuard(RecursiveLevel))
			{
				string parentText = "";

				// The parent is found by reflection and must be a public static Templates method
				// taking only an HttpContext. MasterAdmin calls MasterStudio, which calls Master,
				// so three levels nest and each parent's text comes first.
				if (parentFunction != null)
					parentText = typeof(Templates).GetMethod(parentFunction)
					                              .Invoke(null, new object[] {context})
					                              .ToString();

				var thisText = parentText + File.ReadAllText(resolver.ResolvePath(filename));

				// In that chain MasterAdmin runs at depth 1 and the others at 2 and 3, so paths
				// are expanded once, over the fully assembled text.
				if (!guard.IsTop)
					return thisText;

				var processor = new HtmlPathExpander(resolver);
				thisText = processor.Expand(thisText);
				return thisText;
			}
		}

        public static string Title(HttpContext context)
        {
            return WriteFile(context, "../Templates/title.html");
        }

        public static string Wizards(HttpContext context)
        {
            return WriteFile(context, "../Templates/wizards.html");
        }

        public static string Cursor(HttpContext context)
        {
            return WriteFile(context, "../Templates/cursor.html");
        }

        public static HttpResponseSubstitutionCallback Locales(string locale)
        {
            // Null or blank becomes en-us before the provider maps it; this happens when Locales
            // is called, while the file is read on every callback.
            locale = locale.IfNullOrWhiteSpace("en-us");
            var provider = DashboardProvider.Instance;
            locale = provider.GetUserLocale(locale);

            return
          context =>
              {
                  string filename = context.Server.MapPath("../Templates/locales.html");
                  var fileText = File.ReadAllText(filename);
                  return Regex.Replace(fileText, "{locale}", locale);
              };
        }

        public static string Master(HttpContext context)
        {
            return WriteFile(context, "../Templates/master.html");
        }

        public static string MasterStudio(HttpContext context)
        {
            return WriteFile(context, "../Templates/master-studio.html", "Master");
        }

        public static string MasterAdmin(HttpContext context)
        {
            return WriteFile(context, "../Templates/master-admin.html","MasterStudio");
        }

        public static string AppStart(HttpContext context)
        {
            return WriteFile(context, "../Templates/appStart.html");
        }
    }
}
