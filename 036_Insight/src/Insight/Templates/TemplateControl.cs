using System.Collections.Generic;
using System.IO;
using System.Web.UI;

namespace Insight.Templates
{
    /// <summary>
    /// A control that renders an HTML fragment of ../Templates/ (Template, without ".html"), with
    /// each "{name}" replaced by the value of the parameter of that name.
    /// </summary>
    public abstract class TemplateControl : Control
    {
        public string Template { get; set; }

        protected abstract IEnumerable<KeyValuePair<string, string>> GetTemplateParams();

        protected override void Render(HtmlTextWriter writer)
        {
            var text = File.ReadAllText(Context.Server.MapPath("../Templates/" + Template.Replace('\\', '/') + ".html"));
            foreach (var parameter in GetTemplateParams())
                text = text.Replace("{" + parameter.Key + "}", parameter.Value);
            writer.Write(text);
        }
    }
}
