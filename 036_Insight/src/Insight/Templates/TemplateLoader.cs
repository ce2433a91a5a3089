/*
 * Shared base for the template loaders. It locates the Templates folder and maps a template name
 * to its .html file, trying the name as given and then a dashed form.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;

namespace Insight.Templates
{
    abstract class TemplateLoader
    {
        protected readonly InsightPathResolver pathResolver;
        protected readonly string templateDir;

        protected TemplateLoader(InsightPathResolver pathResolver)
        {
            this.pathResolver = pathResolver;
            // Resolved through the path resolver, which uses Server.MapPath. The constructor
            // throws if the folder does not exist, so every loader fails at creation rather than
            // on first use.
            templateDir = pathResolver.ResolvePath(@"../Templates/");
            if (!Directory.Exists(templateDir))
            {
                throw new InvalidOperationException("Templates directory don't exists");
            }
        }

        public abstract string Load(string rootName);

        protected string GetTemplatePath(string name)
        {
            // Returns the first of name.html and dashed-name.html that exists, or null when
            // neither does.
            return CompliteFileNamesOfTemplate(name)
                .Select(fileName => Path.Combine(templateDir, fileName) + ".html")
                .FirstOrDefault(File.Exists);
        }

        protected IEnumerable<string> CompliteFileNamesOfTemplate(string name)
        {
            yield return name;
            yield return PascaleToDash(name);
        }

        /// <summary>
        /// Inserts a dash before every uppercase letter except the first character, leaving letter
        /// case unchanged. For example, GridView becomes Grid-View and ABTest becomes A-B-Test.
        /// </summary>
        private string PascaleToDash(string name)
        {
            var dashName = new StringBuilder();
            foreach (var letter in name)
            {
                if (char.IsUpper(letter) && dashName.Length > 0)
                {
                    dashName.Append("-");
                }
                dashName.Append(letter);
            }
            return dashName.ToString();
        }
    }
}
