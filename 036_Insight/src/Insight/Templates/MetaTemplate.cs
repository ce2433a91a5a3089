/*
 * Template control for the Common\Meta template. It passes icon and locale as template parameters,
 * and a null Locale is sent as en-us.
 */
using System.Collections.Generic;

namespace Insight.Templates
{
    public class MetaTemplate : TemplateControl
    {
        public MetaTemplate()
        {
            Template = @"Common\Meta";
        }

        public string Icon { get; set; }
        public string Locale { get; set; }

        protected override IEnumerable<KeyValuePair<string, string>> GetTemplateParams()
        {
            yield return new KeyValuePair<string, string>("icon", Icon);
            yield return new KeyValuePair<string, string>("locale", Locale ?? "en-us");
        }
    }
}
