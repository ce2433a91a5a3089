/*
 * Sorts items by the reader parameters' sort options. Each option whose key is a dimension
 * supplies a comparer from that dimension's accessor, and the combined ProcessComparer orders the
 * model taken from each item. Sort options that are not dimensions are skipped. With no sort
 * options, items are returned unsorted.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using IxbeDor.Insight.Common;
using IxbeDor.Insight.DataDefs;
using IxbeDor.Insight.DataProcessing;
using IxbeDor.Insight.DataProcessing.Processes;

namespace Ixbedor.Insight.Node.Services.Processes
{
    internal static partial class ProcessExtensionMethods
    {
        public static IEnumerable<TItem> WithOrderBy<TItem, TModel>(this IEnumerable<TItem> items,
                                                                    ProcessReaderParameters parameters,
                                                                    Func<TItem, TModel> getInstance,
                                                                    Func<string, IProcessDimensionAccessor<TModel>> getAccessor,
                                                                    LogWriter log = null)
        {
            if (items == null) throw new ArgumentNullException(nameof(items));
            if (parameters == null) throw new ArgumentNullException(nameof(parameters));
            if (getInstance == null) throw new ArgumentNullException(nameof(getInstance));
            if (getAccessor == null) throw new ArgumentNullException(nameof(getAccessor));

            // No sort options skips both the stopwatch and comparer construction.
            if (!parameters.SortOptions.Any()) return items;

            using (log.StartStopwatch("OrderBy"))
            {
                // Comparers are listed in SortOptions order, each built from the option's Value.
                var comparer = new ProcessComparer<TModel>(
                    from sortOption in parameters.SortOptions
                    where sortOption.Key.IsDimension
                    let dimensionId = sortOption.Key.DimensionId
                    let accessor = getAccessor(dimensionId)
                    select accessor.CreateComparer(sortOption.Value));

                // OrderBy is deferred, so the stopwatch covers only comparer setup. The actual
                // sort runs when the caller enumerates, and items with equal keys keep their input
                // order.
                return items.OrderBy(getInstance, comparer);
            }
        }
    }
}
