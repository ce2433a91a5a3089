/*
 * Selects rows of an indexed container by time intervals and dimension filters, then groups them
 * by time period and by dimensions. SelectAndGroupBy gets a calculation context, and
 * FindRowsByTimeGroupedEx turns each interval into row ranges: partial ranges in the first and
 * last period row sets and whole ranges in the ones between. ProcessFiltration then narrows every
 * segment through per-dimension finder delegates. The group delegates split the result by each
 * requested dimension, and GetResult applies the process filters. A row range is an IndexInfo<int>
 * pairing a row-set position with an inclusive IndexRange of rows.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Linq.Expressions;
using System.Threading;
using IxbeDor.Insight.Common;
using IxbeDor.Insight.DataProcessing;
using Ixbedor.Insight.Node.Model;
using Ixbedor.Insight.Node.Services.Optimizations;
using static IxbeDor.Insight.Common.Diagnostics;
using TypeUtils = IxbeDor.Insight.Common.TypeUtils;

namespace Ixbedor.Insight.Node.Services {
    internal sealed partial class RowContainer<TModel> {
        /// <summary>
        /// Narrows the ranges one dimension at a time: each finder gets the output of the previous
        /// one, so the result is the intersection of all simple filters that have a matching
        /// finder.
        /// </summary>
        private IEnumerable<IndexInfo<int>> ProcessFiltration(IndexedContainer indexedContainer, IEnumerable<IndexInfo<int>> ranges, RowContainerFilters<TModel> filters, LogWriter log = null, CancellationToken cancellationToken = default) {
            if(indexedContainer == null) { throw new ArgumentNullException(nameof(indexedContainer)); }
            if(ranges == null) { throw new ArgumentNullException(nameof(ranges)); }
            if(filters == null) { throw new ArgumentNullException(nameof(filters)); }

            // Only dimensions present in the plan, in DimensionFinders and in the simple filters
            // take part, and Enumerable.Join keeps the outer order, so finders run in the plan's
            // dimension order.
            foreach(var l in DefaultPlan.Dimensions.Join(DimensionFinders, dimension => dimension.Key, finder => finder.Key, (dimension, finder) => new { dimension, finder }).Join(filters.SimpleFilters, b => b.finder.Key, filter => filter.Key, (b, filter) => new { Finder = b.finder.Value, Filter = filter.Value, b.dimension.Key })) {
                if(cancellationToken.IsCancellationRequested) {
                    // On cancellation no rows are returned at all, rather than a partly filtered
                    // set.
                    return Enumerable.Empty<IndexInfo<int>>();
                }
                ranges = l.Finder(indexedContainer, ranges, l.Filter, log);
            }

            return ranges;
        }

        /// <summary>
        /// Adds up Range.Length over all entries; an empty list gives 0.
        /// </summary>
        private static int GetTotalElementsCount(IList<IndexInfo<int>> rangesList) {
            if(rangesList == null) { throw new ArgumentNullException(nameof(rangesList)); }
            if(rangesList.Count == 0) {
                return 0;
            }
            return rangesList.Sum(i => i.Range.Length);
        }

        private IList<IndexInfo<int>> GetAllRows(IEnumerable<RowSet> rowSets) {
            if(rowSets == null) { throw new ArgumentNullException(nameof(rowSets)); }
            // The position is taken before empty row sets are dropped, so skipping them does not
            // shift later indexes; row counts 3, 0, 5 give (0, [0..2]) and (2, [0..4]).
            return rowSets.Select((t, i) => new { t, i }).Where(x => x.t.Rows.Count > 0).Select(x => new IndexInfo<int>(x.i, new IndexRange(0, x.t.Rows.Count - 1))).ToList();
        }

        /// <summary>
        /// True only when every drilldown is a dimension within the plan's indexing depth, a
        /// matched indexed container exists for the plan key, and the estimated rows per indexed
        /// value reach MinRowsPerDimensionValueForEfficientGrouping; an empty collection gives
        /// false.
        /// </summary>
        public bool CanGroupInContainer(ICollection<DrillDownKey> drilldowns, LogWriter log = null) {
            if(drilldowns == null) { throw new ArgumentNullException(nameof(drilldowns)); }
            if(!drilldowns.Any()) { return false; }

            var plan = DefaultPlan;
            // Maps each of the first IndexingDepth dimension keys to its position in the plan,
            // which the estimate below uses.
            var indexedKeys = plan.Dimensions.Take(plan.IndexingDepth).Select((dim, ind) => new KeyValuePair<string, int>(dim.Key, ind)).ToDictionary();
            var combinable = drilldowns.All(dd => {
                // A drilldown can be grouped in the container only when it is a dimension
                // drill-down (not a time or process one) and the dimension is within the plan's
                // indexing depth.
                if(!dd.IsDimension) {
                    return false;
                }
                return indexedKeys.ContainsKey(dd.DimensionId);
            });
            if(combinable) {
                var container = IndManager.GetMatchedIndexedContainer(plan.Key);
                if(container == null) {
                    return false;
                }
                // Here every drilldown is a dimension one and the collection is not empty, so
                // dimKeys holds one id per drilldown.
                var dimKeys = drilldowns.Where(dd => dd.IsDimension).Select(dd => dd.DimensionId).ToList();
                if(dimKeys.Any()) {
                    var avgRowCount = dimKeys.Sum(key => {
                        var groupIndex = indexedKeys[key];
                        var indexKeys = container.DimensionIndexSetMappings.Keys;
                        Dbg.Assert(indexKeys.Count > 0);
                        // The group count grows with the dimension's depth in the plan and uses
                        // integer division: 41 mapping keys and position 1 give 20 * 2 = 40, so
                        // 10000 rows give an estimate of 250 rows per value.
                        var groupCount = indexKeys.Count / 2 * (groupIndex + 1);
                        return (double) container.Count / groupCount;
                    }) / dimKeys.Count;
                    combinable = avgRowCount >= MinRowsPerDimensionValueForEfficientGrouping;
                    if(!combinable) {
                        log?.Print("Disable container grouping. Avg rows per indexed value = {0}, min value for grouping = {1}", (int) avgRowCount, MinRowsPerDimensionValueForEfficientGrouping);
                    }
                }
            }
            return combinable;
        }

        /// <summary>
        /// Wraps the single interval in an array and leaves planKey and rowTimeDimensionId at their
        /// defaults.
        /// </summary>
        public IList<IGrouping<TModel, TModel>> SelectAndGroupBy(DateTimeRange interval, RowContainerFilters<TModel> filters, TypeUtils.ETimeInterval? groupInterval, IEnumerable<string> groupByDimensionIds, CalendarOptions calendar, LogWriter log = null, CancellationToken cancellationToken = default)
            => SelectAndGroupBy(new[] { interval }, filters, groupInterval, groupByDimensionIds, calendar, log: log, cancellationToken: cancellationToken);

        public IList<IGrouping<TModel, TModel>> SelectAndGroupBy(IReadOnlyList<DateTimeRange> intervals, RowContainerFilters<TModel> filters, TypeUtils.ETimeInterval? groupInterval, IEnumerable<string> groupByDimensionIds, CalendarOptions calendar, string planKey = null, string rowTimeDimensionId = null, LogWriter log = null, CancellationToken cancellationToken = default) {

            if(intervals == null) { throw new ArgumentNullException(nameof(intervals)); }
            if(filters == null) { throw new ArgumentNullException(nameof(filters)); }
            if(groupByDimensionIds == null) { throw new ArgumentNullException(nameof(groupByDimensionIds)); }

            // Rejects a group interval finer than the plan frequency; a null group interval skips
            // this check and means no time grouping.
            if(groupInterval.HasValue
               && DefaultPlan.Frequency.ToTimeInterval() > groupInterval) {
                throw new ArgumentException("Unable to group by interval smaller than the container frequeny");
            }
            
            // The context supplies the indexed container, intervals and filters that every later
            // step uses, so all steps work on the same container.
            var context = GetCalculationContext(intervals, filters, planKey, rowTimeDimensionId);

            GroupedResult result;
            using(var swTotal = log.StartStopwatch("SelectAndGroupBy without GetResult")) {
                // Time selection runs first and creates the segments; filtration and dimension
                // grouping then work inside those segments. After each step, cancellation returns
                // an empty list.
                result = FindRowsByTimeGroupedEx(context.IndexedContainer, groupInterval, context.Intervals, calendar, log, cancellationToken);
                if(cancellationToken.IsCancellationRequested) {
                    return new List<IGrouping<TModel, TModel>>();
                }
                result.FilterSegments(segment => ProcessFiltration(context.IndexedContainer, segment, context.Filters, log, cancellationToken));
                if(cancellationToken.IsCancellationRequested) {
                    return new List<IGrouping<TModel, TModel>>();
                }
                foreach(var dimId in groupByDimensionIds) {
                    // Grouping follows the order of groupByDimensionIds. Each delegate gets the
                    // result, the dimension's index set mapping and its index sets from the same
                    // container.
                    GroupDelegates[dimId](result, dimId, context.IndexedContainer.DimensionIndexSetMappings[dimId], context.IndexedContainer.DimensionIndexSets[dimId]);
                }
                if(cancellationToken.IsCancellationRequested) {
                    return new List<IGrouping<TModel, TModel>>();
                }
            }

            // Materialising the groups, with the process filters, happens outside the stopwatch.
            return result.GetResult(context.Filters.ProcessFilters);
        }

        /// <summary>
        /// Builds one aggregation result and adds the grouped rows of each interval to it in order.
        /// On cancellation it returns what it has collected so far, and the caller checks the token
        /// again.
        /// </summary>
        private GroupedResult FindRowsByTimeGroupedEx(IndexedContainer container, TypeUtils.ETimeInterval? groupInterval, IReadOnlyCollection<DateTimeRange> intervals, CalendarOptions calendar, LogWriter log = null, CancellationToken cancellationToken = default) {
            if(container == null) { throw new ArgumentNullException(nameof(container)); }
            if(intervals == null) { throw new ArgumentNullException(nameof(intervals)); }

            using(log.IsVerboseEnabled() ? log.StartStopwatch("FindRowsByTimeGroupedEx({0})", (object)string.Join("; ", intervals)) : StopwatchLogger.Empty) {
                var result = GroupedResult.CreateForAggregation(container.RowSets, calendar, log);

                foreach(var interval in intervals) {
                    var searchInterval = interval;
                    // A right bound at midnight becomes one tick earlier, so rows stamped exactly
                    // at the bound are left out.
                    if(interval.Right != null) {
                        // right bound is included so we need to modify it
                        searchInterval = searchInterval.ChangeRight(interval.Right.Value.AddTicks(-1));
                    }
                    result.Add(FindRowsByTimeGroupedEx(container, calendar, groupInterval, searchInterval, log));
                    if(cancellationToken.IsCancellationRequested) {
                        return result;
                    }
                }
                return result;
            }
        }

        /// <summary>
        /// Without row time or a group interval, all matching rows form one segment. Otherwise each
        /// period row set adds its ranges under the time of its first row.
        /// </summary>
        private GroupedResult FindRowsByTimeGroupedEx(IndexedContainer container, CalendarOptions calendar, TypeUtils.ETimeInterval? groupInterval, DateTimeRange interval, LogWriter log = null) {
            if(container == null) { throw new ArgumentNullException(nameof(container)); }

            var rowSets = container.RowSets;
            var result = new GroupedResult(rowSets, groupInterval, calendar, log);
            if(!HasRowTime || !groupInterval.HasValue) {
                // means that the container don't support time dimension or group by it was not specified so return the matching rows as a single segment
                result.AddSingleSegment(FindRowsByTime(container, interval, calendar));
                return result;
            }

            // The bounds are aligned to the start of their period at the container's interval, so
            // they can be compared with PeriodStart.
            var start = interval.Left?.IntervalStart(container.Interval, calendar);
            var end = interval.Right?.IntervalStart(container.Interval, calendar);

            // Null means the interval starts at or before the first row set, so the middle loop
            // takes row sets from position 0 whole. A negative search result is complemented into
            // an insertion point.
            int? startPeriodIndex = start == null || rowSets.Count > 0 && rowSets[0].PeriodStart >= interval.Left ? (int?) null : BinarySearch(rowSets, 0, rowSets.Count - 1, start.Value);
            if(startPeriodIndex < 0) {
                startPeriodIndex = ~startPeriodIndex;
            }
            // A start past the last row set leaves nothing to add; a null start compares false and
            // goes on.
            if(startPeriodIndex >= rowSets.Count) {
                return result;
            }

            // Null means no right bound, or the end's period lies after the last row set, so row
            // sets through the last one are taken whole; an index past the end is also turned into
            // null.
            int? endPeriodIndex = end == null || rowSets.Count > 0 && rowSets[rowSets.Count - 1].PeriodStart < end ? (int?) null : BinarySearch(rowSets, 0, rowSets.Count - 1, end.Value);
            if(endPeriodIndex < 0) {
                endPeriodIndex = ~endPeriodIndex;
            }
            if(endPeriodIndex >= rowSets.Count) {
                endPeriodIndex = null;
            }

            // The first period is scanned row by row because the interval may begin inside it; a
            // null end is treated as unbounded here.
            if(startPeriodIndex.HasValue && startPeriodIndex <= (endPeriodIndex ?? int.MaxValue)) {
                // find first
                var firstRowTime = container.GetRowTime(startPeriodIndex.Value, 0);
                if(firstRowTime != null) {
                    foreach(var indexInfo in ScanPeriodForRanges(container, startPeriodIndex.Value, interval)) {
                        result.Add(firstRowTime.Value, indexInfo);
                    }
                }
            }
            // Collect all middle
            for(var i = (startPeriodIndex ?? -1) + 1; i <= (endPeriodIndex ?? rowSets.Count) - 1; i++) {
                var rowTime = container.GetRowTime(i, 0);
                if(rowTime != null) {
                    result.Add(rowTime.Value, new IndexInfo<int>(i, new IndexRange(0, rowSets[i].Rows.Count - 1)));
                }
            }

            // The last period is scanned only when it differs from the first, so a single-period
            // interval is not added twice.
            if(endPeriodIndex.HasValue && endPeriodIndex != startPeriodIndex) {
                // find last
                var lastRowTime = container.GetRowTime(endPeriodIndex.Value, 0);
                if(lastRowTime != null) {
                    foreach(var indexInfo in ScanPeriodForRanges(container, endPeriodIndex.Value, interval)) {
                        result.Add(lastRowTime.Value, indexInfo);
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Builds item =&gt; item.Property, or item =&gt; transformation.GetIndex(item.Property)
        /// when the optimizations supply a transformation for the dimension, and compiles it on
        /// every call. GetIndex is looked up by name on the transformation's runtime type, and the
        /// lambda's body type must fit TValue, or Expression.Lambda throws.
        /// </summary>
        public static Func<TModel, TValue> GetSelector<TValue>(ModelMetadata metadata, string dimensionId, OptimizationContext optimizations) {
            if(metadata == null) { throw new ArgumentNullException(nameof(metadata)); }
            if(dimensionId == null) { throw new ArgumentNullException(nameof(dimensionId)); }

            var dimension = metadata.Dimensions[dimensionId];
            var dataItem = Expression.Parameter(typeof(TModel));
            var memberAccess = Expression.Property(dataItem, dimension.PropertyInfo);

            Expression<Func<TModel, TValue>> expr;
            IValueTransformation valueTransformation = optimizations?.GetTransformation(dimensionId);
            if(valueTransformation == null) {
                expr = Expression.Lambda<Func<TModel, TValue>>(memberAccess, dataItem);
            } else {
                expr = Expression.Lambda<Func<TModel, TValue>>(
                    Expression.Call(Expression.Constant(valueTransformation), "GetIndex", null, memberAccess),
                    dataItem);
            }

            return expr.Compile();
        }

        /// <summary>
        /// Forwards to FindRowsCore with the comparer moved ahead of the metadata type; TValue is
        /// only passed through.
        /// </summary>
        private IEnumerable<IndexInfo<int>> FindRowsByDimension<TDimension, TValue>(IndexedContainer indexedContainer, Func<TModel, TDimension> indexSelector, Func<TModel, TDimension> valueSelector, string dimensionId, IEnumerable<IndexInfo<int>> ranges, MetadataType type, ICollection<FilterValue> filter, IEqualityComparer<TDimension> comparer, LogWriter log = null) => FindRowsCore<TDimension, TValue>(indexedContainer, indexSelector, valueSelector, dimensionId, ranges, filter, comparer, type, log);

        /// <summary>
        /// Collects the ranges of every non-empty interval, with each right bound made exclusive,
        /// using a default CalendarOptions, and sorts the combined list.
        /// </summary>
        private IList<IndexInfo<int>> FindRowsByTime(IndexedContainer container, IEnumerable<DateTimeRange> intervals, LogWriter log = null) {
            if(intervals == null) { throw new ArgumentNullException(nameof(intervals)); }
            if(container == null) { throw new ArgumentNullException(nameof(container)); }

            // Materialised once because the intervals are enumerated up to three times: for the
            // log text, the empty check and the loop.
            var intervalList = intervals.AsCollection();

            using(log.IsVerboseEnabled() ? log.StartStopwatch("FindRowsByTime({0})", (object)string.Join("; ", intervalList)) : StopwatchLogger.Empty) {
                var result = new List<IndexInfo<int>>();
                if(!intervalList.Any()) {
                    return result;
                }
                foreach(var interval in intervalList) {
                    if(!interval.IsEmpty) {
                        var searchInterval = interval;
                        if(interval.Right != null) {
                            // right bound is included so we need to modify it
                            searchInterval = searchInterval.ChangeRight(interval.Right.Value.AddTicks(-1));
                        }

                        result.AddRange(FindRowsByTime(container, searchInterval, default(CalendarOptions)));
                    }
                }
                // Ranges from several intervals are appended one interval after another, so
                // sorting puts them in the default order of IndexInfo<int>.
                result.Sort();
                return result;
            }
        }
    }
}
