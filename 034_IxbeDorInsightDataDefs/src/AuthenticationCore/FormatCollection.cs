using System;
using System.Collections.Generic;
using IxbeDor.Insight.Common;

namespace IxbeDor.Insight.DataDefs.AuthenticationCore
{
    /// <summary>
    /// Number formats keyed by their name (a session's formats, one per name).
    /// </summary>
    public class FormatCollection : KeyedItemCollection<string, Format>
    {
        public FormatCollection()
        {
        }

        public FormatCollection(IEnumerable<Format> formats)
        {
            if (formats == null) throw new ArgumentNullException("formats");

            Add(formats);
        }

        protected override string GetKeyForItem(Format item)
        {
            return item.Name;
        }
    }
}
