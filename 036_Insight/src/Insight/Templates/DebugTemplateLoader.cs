/*
 * Assembles a page by inlining templates recursively. Each top-level template element is replaced
 * by the contents of the file its src names, and the assembled markup is then passed through
 * HtmlPathExpander. Template files are read from disk on every Load call.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using IxbeDor.Insight.Common.HttpUtils;
using HtmlAgilityPack;

namespace Insight.Templates
{
    class DebugTemplateLoader : TemplateLoader
    {
        /// <summary>
        /// Holds the full paths already inlined, compared case-insensitively. A second reference to
        /// the same file yields an empty string, so a shared template appears only once and
        /// reference cycles end.
        /// </summary>
        private readonly HashSet<string> loadedTemplate = new HashSet<string>(StringComparer.CurrentCultureIgnoreCase);
        private readonly HtmlPathExpander expander;

        public DebugTemplateLoader(InsightPathResolver pathResolver) : base(pathResolver)
        {
            expander = new HtmlPathExpander(pathResolver);
        }

        public override string Load(string rootName)
        {
            var rootPage = LoadTemplate(rootName);
            return expander.Expand(rootPage);
        }

        private string LoadTemplate(string name)
        {
            var fullPath = GetTemplatePath(name);
            if (fullPath == null)
                throw new InvalidOperationException(string.Format("File not found for template {0}", name));

            if (!loadedTemplate.Add(fullPath))
                return string.Empty;

            return ReplaceInnerTemplates(fullPath);
        }

        private string ReplaceInnerTemplates(string fullPath)
        {
            var document = new HtmlDocument
            {
                OptionWriteEmptyNodes = true
            };
            document.LoadHtml(File.ReadAllText(fullPath));
            var templateNodes = document.DocumentNode.SelectNodes(@"template");
            // SelectNodes returns null when nothing matches, hence the empty fallback. The
            // relative path "template" matches only direct children of the document root.
            foreach (var node in templateNodes ?? Enumerable.Empty<HtmlNode>())
            {
                var src = node.GetAttributeValue("src", string.Empty);
                // The loaded markup is inserted as a text node, so it is written out verbatim and
                // not parsed again.
                var replacedNode = document.CreateTextNode(LoadTemplate(src));
                node.ParentNode.ReplaceChild(replacedNode, node);
            }
            using (var output = new StringWriter())
            {
                document.Save(output);
                return output.ToString();
            }
        }
    }
}
