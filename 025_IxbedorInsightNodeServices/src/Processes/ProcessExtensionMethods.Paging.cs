using System;
using System.Collections.Generic;
using System.Linq;
using IxbeDor.Insight.Common;
using IxbeDor.Insight.DataProcessing;

namespace Ixbedor.Insight.Node.Services.Processes
{
    internal static partial class ProcessExtensionMethods
    {
        /// <summary>
        /// Returns one page starting at option.StartIndex with at most option.Size items. An empty
        /// option means no paging and returns every item.
        /// </summary>
        public static IEnumerable<TModel> WithPaging<TModel>(this IEnumerable<TModel> items, PagingOptions option, LogWriter log = null)
        {
            if (items == null) throw new ArgumentNullException(nameof(items));

            if (option.IsEmpty) return items;

            // Skip and Take are deferred, so the stopwatch times only building the query, not
            // enumerating the page.
            using (log.StartStopwatch("Paging"))
                return items
                    .Skip(option.StartIndex)
                    .Take(option.Size);
        }
    }
}
