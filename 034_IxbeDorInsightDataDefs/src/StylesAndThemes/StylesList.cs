/*
 * List of styles with lookup by exact Name. The string indexer returns the first match or null,
 * and ContainsName is true only when that lookup finds an entry.
 */
using System.Collections.Generic;
using System.Linq;

namespace IxbeDor.Insight.DataDefs.StylesAndThemes
{
    public class StylesList : List<BaseStyle>
    {
        public BaseStyle this[string name]
        {
            get
            {
                return this.FirstOrDefault(style => style.Name == name);
            }
        }

        public bool ContainsName(string name)
        {
            return this[name] != null;
        }
    }
}
