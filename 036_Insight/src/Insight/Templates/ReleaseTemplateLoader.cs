/*
 * Assembles a page by concatenating templates in dependency order instead of inlining them: every
 * template referenced by src is emitted before the template that references it. A template that
 * has a matching file in Scripts/ becomes a script tag with a version query, and one without is
 * copied in as raw HTML. In debug mode, .js files are looked for instead of .min.js files.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using IxbeDor.Insight.Common;
using HtmlAgilityPack;

namespace Insight.Templates
{
    class ReleaseTemplateLoader : TemplateLoader
    {
        private readonly string scriptsDir;
        private readonly bool _isDebug;

        public ReleaseTemplateLoader(InsightPathResolver pathResolver, bool isDebug)
            : base(pathResolver)
        {
            _isDebug = isDebug;
            scriptsDir = pathResolver.ResolveInsightPath(@"Scripts/");
            // Throws at construction if the Scripts folder is missing; the base constructor has
            // already checked the Templates folder the same way.
            if (!Directory.Exists(scriptsDir))
            {
                throw new InvalidOperationException("Scripts directory don't exists");
            }
        }

        public override string Load(string rootName)
        {
            var document = new HtmlDocument
            {
                OptionWriteEmptyNodes = true
            };
            LoadTemplates(rootName, document);
            using (var output = new StringWriter())
            {

                document.Save(output);
                return output.ToString();
            }
        }

        private void LoadTemplates(string rootName, HtmlDocument document)
        {
            LoadTemplates(rootName, document, new HashSet<string>());
        }

        private void LoadTemplates(string rootName, HtmlDocument document, HashSet<string> visited)
        {
            // Visited is created fresh for each Load call, so each template is emitted at most
            // once and cycles stop. The order is post-order: if A references B and B references C,
            // the output is C, B, A.
            if (!visited.Add(rootName))
            {
                return;
            }
            var dependTemplate = GetDependTemplates(rootName);
            foreach (var name in dependTemplate)
            {
                LoadTemplates(name, document, visited);
            }
            LoadTemplate(rootName, document);
        }

        private void LoadTemplate(string rootName, HtmlDocument document)
        {
            var templatePath = GetTemplatePath(rootName);
            var scriptUrl = GetTemplateScriptUrl(rootName);
            if (scriptUrl != null)
            {
                HtmlNode element = document.CreateElement("script");
                // The query string carries the value of BAMConfiguration.GetVersion(), so the
                // script URL changes whenever that value changes.
                element.Attributes.Add("src", scriptUrl + "?ver=" + BAMConfiguration.GetVersion());
                document.DocumentNode.ChildNodes.Add(element);
            }
            else
            {
                var htmlTextNode = document.CreateTextNode(File.ReadAllText(templatePath));
                document.DocumentNode.ChildNodes.Add(htmlTextNode);
            }
            // Each emitted script tag or HTML block is followed by a newline text node.
            document.DocumentNode.ChildNodes.Add(document.CreateTextNode(System.Environment.NewLine));
        }

        private string[] GetDependTemplates(string rootName)
        {
            var templatePath = GetTemplatePath(rootName);
            var document = new HtmlDocument
            {
                OptionWriteEmptyNodes = true
            };
            document.Load(templatePath);
            var templateNodes = document.DocumentNode.SelectNodes(@"template");
            return templateNodes != null
                ? templateNodes.Select(n => n.Attributes["src"].Value).ToArray()
                : new string[0];
        }

        private string GetTemplateScriptUrl(string name)
        {
            // Tries the name as given first, then its dashed form. For example, MainView checks
            // Scripts/MainView.min.js and then Scripts/Main-View.min.js. The first file that
            // exists is turned into a URL, and null is returned when neither exists.
            return CompliteFileNamesOfTemplate(name)
                .Select(fileName => Path.Combine(scriptsDir, fileName) + (_isDebug ? ".js" : ".min.js"))
                .Where(File.Exists)
                .Select(path => pathResolver.ResolveUrl(path)).FirstOrDefault();
        }
    }
}
