/*
 * Selects the row ranges of an indexed container that fall inside a time interval, then narrows
 * them by filter values on one dimension. FindRowsByTime finds the two boundary row sets by binary
 * search over their period starts. It takes the row sets between them whole and lets
 * ScanPeriodForRanges cut matching runs out of the boundary sets. FindRowsCore splits the filters
 * into a fast group, handled by ProcessFastFilters through key lookups or per-row equality checks,
 * and a slow group, passed with the value selector to FindRowsSlow over the ranges the fast pass
 * left. For indexed dimensions, text and comparison filters are first rewritten as In filters over
 * the matching stored keys.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using IxbeDor.Insight.Common;
using IxbeDor.Insight.Common.TypeUtils;
using IxbeDor.Insight.DataBaseManager;
using IxbeDor.Insight.DataDefs;
using IxbeDor.Insight.DataProcessing;
using IxbeDor.Insight.DBCore;
using Microsoft.VisualBasic.CompilerServices;
namespace Ixbedor.Insight.Node.Services
{
    sealed partial class RowContainer<TModel>
    {
        /// <summary>
        /// Returns (row set index, inclusive row range) pairs for rows whose time lies in interval;
        /// a null side of the interval means it is open on that side. Both bounds are found by
        /// binary search, so row sets are expected in ascending PeriodStart order. The result is
        /// empty when the container has no row sets, when the start falls past the last set, or
        /// when the end falls before the first set.
        /// </summary>
        private IList<IndexInfo<Int32>> FindRowsByTime(IndexedContainer container, DateTimeRange interval, CalendarOptions calendar)
        {
            DateTime? leftBound;
            DateTime? rightBound;

            if (container == null)
            {
                throw new ArgumentNullException(nameof(container));
            }

            var rowSets = container.RowSets;
            var result = new List<IndexInfo<Int32>>();

            if (!rowSets.Any())
            {
                return result;
            }

            // Both bounds are widened to whole periods of the default plan's frequency, so the
            // binary searches work on period boundaries while the row-level checks below still use
            // the exact interval.
            ETimeInterval tInterval = DefaultPlan.Frequency.ToTimeInterval();

            var start = interval.Left != null ? interval.Left.Value.IntervalStart(tInterval, calendar) : (DateTime?) null;
            var end = interval.Right != null ? interval.Right.Value.IntervalEnd(tInterval, calendar) : (DateTime?) null;

            int? leftIndex;
            int? rightIndex;

            // leftIndex stays null when the interval is open on the left or starts at or before
            // the first set's period start; null then means set 0 is taken whole rather than cut
            // row by row.
            if ((start == null) || (rowSets.Count > 0 && rowSets[0].PeriodStart >= interval.Left))
            {
                leftIndex = null;
            }
            else
            {
                // Otherwise leftIndex names the boundary row set whose rows are checked against
                // the exact left bound.
                leftIndex = BinarySearch(rowSets, 0, rowSets.Count - 1, start.Value);
                if ((leftIndex != null) && (leftIndex < 0))
                {
                    // negative value is the complement of the insertion point
                    leftIndex = ~leftIndex.Value;
                }
            }

            // A null leftIndex compares false here, so only a found index past the end stops the
            // search.
            if (leftIndex >= rowSets.Count)
            {
                return result;
            }

            var lastPeriodStart = rowSets[rowSets.Count - 1].PeriodStart;
            // rightIndex stays null when the interval is open on the right or its aligned end lies
            // after the end of the last period; every set from the left boundary through the last
            // is then taken.
            if ((end == null) || (rowSets.Count > 0 && lastPeriodStart != null && lastPeriodStart.Value.IntervalEnd(tInterval, calendar) < end))
            {
                rightIndex = null;
            }
            else
            {
                // Otherwise rightIndex is one past the last row set to visit, and the set at
                // rightIndex - 1 is the one scanned row by row.
                rightIndex = BinarySearch(rowSets, 0, rowSets.Count - 1, end.Value);
                if ((rightIndex != null) && (rightIndex < 0))
                {
                    // negative value is the complement of the insertion point
                    rightIndex = ~rightIndex.Value;
                }
            }

            // An index of 0 means the end lies before the first row set, so no row can match.
            if (rightIndex == 0)
            {
                return result;
            }

            // first period.
            if (leftIndex != null)
            {
                // The left boundary set can hold rows both before and inside the interval, so its
                // matching runs are cut out row by row.
                var firstElements = ScanPeriodForRanges(container, leftIndex.Value, interval);
                foreach (var rowset in firstElements)
                {
                    result.Add(rowset);
                }
            }


            // Null bounds are replaced by -1 and Count + 1 so the loop covers only the sets
            // strictly between the boundary sets. With 10 sets, leftIndex 2 and rightIndex 6 give
            // 6 - 2 = 4 > 2, so sets 3 and 4 are taken whole and set 5 is scanned below. With both
            // bounds null, sets 0 to 9 are taken whole.
            if (((rightIndex ?? rowSets.Count + 1) - (leftIndex ?? -1)) > 2)
            {
                for (int buckedIndex = (leftIndex ?? -1) + 1;
                    buckedIndex <= (rightIndex ?? rowSets.Count + 1) - 2;
                    buckedIndex++)
                {
                    var bucket = rowSets[buckedIndex];
                    // Empty row sets add no range, since Count - 1 would give an end of -1.
                    if (bucket.Rows.Count > 0)
                        result.Add(new IndexInfo<int>(buckedIndex, new IndexRange(0, bucket.Rows.Count - 1)));
                }
            }

            // The right boundary set is scanned unless it is the same set already scanned as the
            // left one. When leftIndex is null, the lifted comparison is true, so the set is
            // scanned.
            if (rightIndex != null && ((rightIndex - 1) != leftIndex))
            {
                var lastElements = ScanPeriodForRanges(container, rightIndex.Value - 1, interval);
                foreach (var rowset in lastElements)
                {
                    result.Add(rowset);
                }
            }

            return result;
        }

        /// <summary>
        /// Lazily yields each maximal run of consecutive rows in one row set whose time lies in
        /// interval, as an inclusive range. For rows matching as F,T,T,F,T it yields 1..2 and 4..4.
        /// Because this is an iterator, the null check on container runs only when enumeration
        /// starts.
        /// </summary>
        private IEnumerable<IndexInfo<int>> ScanPeriodForRanges(IndexedContainer container, int rowSetIndex, DateTimeRange interval)
        {
            if (container == null)
            {
                throw new ArgumentNullException(nameof(container));
            }

            int? startIndex = null;
            var rowSets = container.RowSets;
            var rowSet = rowSets[rowSetIndex];

            for (int index = 0; index < rowSet.Rows.Count; index++)
            {
                // Each row's time is compared with the exact interval, not the period-aligned
                // bounds used to pick the row set.
                var rowTime = container.GetRowTime(rowSetIndex, index);
               
                bool isTimeMatches = ((interval.Left == null || rowTime >= interval.Left) &&
                                      (interval.Right == null || rowTime <= interval.Right));

                // A run opens at the first matching row after a gap or at the start.
                bool shouldAddRange = !startIndex.HasValue && isTimeMatches;
                if (shouldAddRange) // found start interval
                {
                    startIndex = index;
                }

                // The first non-matching row closes the open run at the previous row.
                bool shouldYieldRange = (startIndex.HasValue && !isTimeMatches);

                if (shouldYieldRange)
                {
                    yield return new IndexInfo<int>(rowSetIndex, new IndexRange(startIndex.Value, index - 1));
                    startIndex = null;
                }
            }

            // A run still open after the last row reaches the end of the row set.
            if (startIndex.HasValue)
            {
                yield return new IndexInfo<int>(rowSetIndex, new IndexRange(startIndex.Value, rowSet.Rows.Count - 1));
            }
        }

        /// <summary>
        /// Narrows ranges to rows passing every filter on one dimension. Fast filters go through
        /// ProcessFastFilters with indexSelector, then the remaining filters go to FindRowsSlow
        /// with valueSelector over the already narrowed ranges. An empty filter collection returns
        /// ranges unchanged.
        /// </summary>
        private IEnumerable<IndexInfo<int>> FindRowsCore<TDimension, TValue>(IndexedContainer indexedContainer,
            Func<TModel, TDimension> indexSelector,
            Func<TModel, TDimension> valueSelector,
            string dimensionId,
            IEnumerable<IndexInfo<int>> ranges,
            ICollection<FilterValue> filter,
            IEqualityComparer<TDimension> comparer,
            MetadataType type,
            LogWriter log = null)
        {

            if (indexSelector == null)
            {
                throw new ArgumentNullException(nameof(indexSelector));
            }

            if (valueSelector == null)
            {
                throw new ArgumentNullException(nameof(valueSelector));
            }

            if (ranges == null)
            {
                throw new ArgumentNullException(nameof(ranges));
            }

            if (filter == null)
            {
                throw new ArgumentNullException(nameof(filter));
            }

            if (!filter.Any())
            {
                return ranges;
            }

            bool isVerboseEnabled = log.IsVerboseEnabled();
            var stopwatch = Stopwatch.StartNew();
            bool isIndexedDimension = indexedContainer.DimensionIndexSetMappings.ContainsKey(dimensionId);
            int readyCount = -1;

            if (isVerboseEnabled)
            {
                // When verbose logging is on, ranges is replaced by its AsCollection form so the
                // source count can be taken, and that same form is passed on to the filter passes.
                ranges = ranges.AsCollection();
                readyCount = ranges.Count();
            }

            // Duplicate filters are dropped so that no filter is applied twice.
            filter = filter.Distinct().ToList();

            // Create transformation routine for given value
            var transformation = Optimizations.GetTransformation<TValue, TDimension>(dimensionId);

            // Equality and set-membership filters count as fast for every dimension.
            var fastTypes = new HashSet<EFilterType>
            {
                EFilterType.NotEqual,
                EFilterType.Equal,
                EFilterType.WhereIn,
                EFilterType.WhereNotIn
            };

            // Text-matching and comparison filters count as fast only on indexed dimensions, where
            // they can be resolved against the stored keys. On other dimensions they fall to the
            // slow pass.
            var fastForIndexedTypes = new HashSet<EFilterType>
            {
                EFilterType.Includes,
                EFilterType.Starts,
                EFilterType.Ends,
                EFilterType.Greater,
                EFilterType.GreaterOrEqual,
                EFilterType.Less,
                EFilterType.LessOrEqual
            };

            var fastFilters = filter.Where(i => fastTypes.Contains(i.FilterType) || 
                                                (isIndexedDimension && fastForIndexedTypes.Contains(i.FilterType)))
                                    .ToList();

            var slowFilters = filter.Where(item => !fastFilters.Contains(item))
                                    .ToList();

            // fast pass
            if (fastFilters.Any())
            {

                // In case of an indexed dimension, we have an array of sets that index
                // related positions of the dimension on the actual array

                ranges = ProcessFastFilters(indexedContainer, indexSelector,
                    ranges, fastFilters, dimensionId, comparer, transformation, type,
                    isIndexedDimension);
            }


            // Slow filters see only the ranges left by the fast pass.
            if (slowFilters.Any())
            {
                // Else we use plain checking over ranges
                ranges = FindRowsSlow(indexedContainer.RowSets, valueSelector, ranges, slowFilters, transformation);
            }

            stopwatch.Stop();

            // The elapsed time covers both passes. The destination count is taken from the final
            // ranges passed through AsCollection.
            if (isVerboseEnabled)
            {

                var readyCollection = ranges.AsCollection();

                log.Print("FindRowsCore for {0} dimension {1}: fast filters count: {2}; slow filters count: {3}; source ranges: {4}; destination ranges: {5}; filter time: {6}",
                    isIndexedDimension ? "indexed" : "non-indexed", dimensionId,
                    fastFilters.Count, slowFilters.Count, readyCount, readyCollection.Count, stopwatch.Elapsed);
            }

            return ranges;
        }

        /// <summary>
        /// Applies equality-type filters to ranges, and on indexed dimensions also text and
        /// comparison filters. Positive values (Equal, WhereIn) are applied first and negative
        /// values (NotEqual, WhereNotIn) then work on that result, each through the dimension's
        /// index when there is one, or through indexSelector otherwise. fastFilters is changed in
        /// place, because rules built from the stored keys are appended to it.
        /// </summary>
        private IEnumerable<IndexInfo<Int32>> ProcessFastFilters<TDimension, TValue>(
            IndexedContainer indexedContainer,
            Func<TModel, TDimension> indexSelector,
            IEnumerable<IndexInfo<Int32>> ranges,
            List<FilterValue> fastFilters,
            string dimensionId,
            IEqualityComparer<TDimension> comparer,
            Optimizations.IValueTransformation<TValue, TDimension> transformation,
            MetadataType type,
            bool isIndexedDimension)
        {

            if (indexedContainer == null)
            {
                throw new ArgumentNullException(nameof(indexedContainer));
            }

            if (indexSelector == null)
            {
                throw new ArgumentNullException(nameof(indexSelector));
            }

            if (ranges == null)
            {
                throw new ArgumentNullException(nameof(ranges));
            }

            if (fastFilters == null)
            {
                throw new ArgumentNullException(nameof(fastFilters));
            }

            if (dimensionId == null)
            {
                throw new ArgumentNullException(nameof(dimensionId));
            }

            if (isIndexedDimension)
            {
                // mappings holds the dimension's stored keys, each with the range of positions it
                // owns in the dimension's index set.
                var mappings = (IndexInfo<TDimension>[]) indexedContainer.DimensionIndexSetMappings[dimensionId];

                // Each text rule becomes an In filter listing the stored keys that match any value
                // of that filter type. It is null when no key matches or the dimension's value
                // type is not string.
                var containsRule = AdjustFilters(fastFilters, EFilterType.Includes,
                    (indexedValue, filterValue) => indexedValue.Contains(filterValue, StringComparison.InvariantCultureIgnoreCase), mappings,
                    transformation);

                var startsWithRule = AdjustFilters(fastFilters, EFilterType.Starts,
                    (indexedValue, filterValue) => indexedValue.StartsWith(filterValue, StringComparison.InvariantCultureIgnoreCase), mappings,
                    transformation);

                var endsWithRule = AdjustFilters(fastFilters, EFilterType.Ends,
                    (indexedValue, filterValue) => indexedValue.EndsWith(filterValue, StringComparison.InvariantCultureIgnoreCase), mappings,
                    transformation);

                var compareFilterTypes = new HashSet<EFilterType>
                {
                    EFilterType.Greater,
                    EFilterType.GreaterOrEqual,
                    EFilterType.Less,
                    EFilterType.LessOrEqual
                };

                var compareFilters = fastFilters.Where(i => compareFilterTypes.Contains(i.FilterType)).ToList();
                // All comparison filters are folded into one In filter over the keys that satisfy
                // each of them.
                var satisfyRule = !compareFilters.Any() ? null : AdjustFiltersSatisfy(compareFilters,
                    (filter, value) => filter.IsSatisfy(value), mappings, 
                    transformation);             

                // The rules above test the stored keys as they are, so only untransformed keys (not
                // ASCII- or dictionary-encoded) show that a filter matching none of them matches no
                // row.
                bool isPlainKey = transformation == null;
                bool isStringDimension = isPlainKey && typeof(TValue) == typeof(string);
                // When any such filter type is present but its rule came back null, the search
                // ends with an empty result without touching ranges.
                if ((isStringDimension && containsRule == null && fastFilters.Any(i => i.FilterType == EFilterType.Includes)) ||
                    (isStringDimension && startsWithRule == null && fastFilters.Any(i => i.FilterType == EFilterType.Starts)) ||
                    (isStringDimension && endsWithRule == null && fastFilters.Any(i => i.FilterType == EFilterType.Ends)) ||
                    (isPlainKey && satisfyRule == null && compareFilters.Any()))
                {
                    return new List<IndexInfo<int>>(); // nothing found
                }

                // The appended rules join fastFilters, which GetValues reads below along with the
                // caller's own filters.
                if (containsRule != null)
                {
                    fastFilters.Add(containsRule);
                }

                if (startsWithRule != null)
                {
                    fastFilters.Add(startsWithRule);
                }

                if (endsWithRule != null)
                {
                    fastFilters.Add(endsWithRule);
                }

                if (satisfyRule != null)
                {
                    fastFilters.Add(satisfyRule);
                }
            }

            var eqFilterTypes = new HashSet<EFilterType>
            {
                EFilterType.Equal,
                EFilterType.WhereIn
            };
            // Values from every Equal and WhereIn filter are pooled into one set, so two Equal
            // filters with values A and B admit rows holding either value.
            var positiveValues = new HashSet<TDimension>(GetValues<TDimension, TValue>(fastFilters, type, transformation, eqFilterTypes, true), comparer);
            // When equality filters are the only fast filters and together yield no values, no row
            // can match.
            if (!positiveValues.Any() && fastFilters.All(i => eqFilterTypes.Contains(i.FilterType)))
            {
                return new List<IndexInfo<int>>(); // nothing found
            }

            // Equality filters with no values, alongside other fast filters, leave ranges as they
            // are at this step.
            if (fastFilters.Any(i => eqFilterTypes.Contains(i.FilterType)) && positiveValues.Any())
            {
                // we have positive filter values
                if (isIndexedDimension)
                {
                    ranges = FindRowsCoreByIndexEquals(indexedContainer, dimensionId, ranges, positiveValues);
                }
                else
                {
                    ranges = FindRowsCoreUnindexedEquals(indexedContainer, indexSelector, dimensionId, ranges, positiveValues,
                        comparer); 
                }
            }

            var neqFilterTypes = new HashSet<EFilterType>
            {
                EFilterType.NotEqual,
                EFilterType.WhereNotIn
            };
            // Negative values are pooled the same way and removed from whatever ranges the
            // positive step left.
            var negativeValues = new HashSet<TDimension>(GetValues<TDimension, TValue>(fastFilters, type, transformation, 
                neqFilterTypes, false), comparer);

            if (negativeValues.Any())
            {
                if (isIndexedDimension)
                {
                    ranges = FindRowsCoreByIndexNotEquals(indexedContainer, dimensionId, ranges,
                        negativeValues);
                }
                else
                {
                    ranges = FindRowsCoreUnindexedNotEquals(indexedContainer.RowSets, indexSelector, dimensionId, ranges,
                        negativeValues, comparer);
                }
            }

            return ranges;
        }

        /// <summary>
        /// Turns the filters of one text type into an In filter over the stored keys accepted by
        /// filterFunc; a key is kept if it matches any filter value. With Starts value ab and keys
        /// abc, xab and ABd, the case-insensitive test keeps abc and ABd. Returns null when the
        /// value type is not string, when no filter of that type exists, or when no key matches.
        /// </summary>
        private FilterValue AdjustFilters<TValue, TDimension>(
            ICollection<FilterValue> fastFilters, 
            EFilterType filterType,
            Func<string, string, bool> filterFunc, 
            IndexInfo<TDimension>[] mappings,
            Optimizations.IValueTransformation<TValue, TDimension> transformation)
        {

            if (fastFilters == null)
            {
                throw new ArgumentNullException(nameof(fastFilters));
            }

            if (filterFunc == null)
            {
                throw new ArgumentNullException(nameof(filterFunc));
            }

            if (mappings == null)
            {
                throw new ArgumentNullException(nameof(mappings));
            }

            // dimension has string type encoded - get values for positive filter from matched metadata values
            if (typeof (TValue) == typeof (string))
            {
                var values = fastFilters
                    .Where(i => i.FilterType == filterType)
                    .SelectMany(filter => filter.Values,
                        (filter, value) => ValueConverter.ToString(value)).ToList();

                if (values.Any())
                {
                    var matched = mappings
                        .Select(item => new {key = item, value = ValueConverter.ToString(item.Value)})
                        .Where(b => values.Any(value => filterFunc(b.value, value)))
                        .Select(b => b.value)
                        .ToList();

                    if (matched.Any())
                    {
                        return FilterValue.In(matched);
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Builds an In filter from the stored keys that satisfy every filter in sourceFilters, so
        /// a key passing one comparison but failing another is left out. Returns null when no key
        /// passes all of them.
        /// </summary>
        private FilterValue AdjustFiltersSatisfy<TValue, TDimension>(
            ICollection<FilterValue> sourceFilters, 
            Func<FilterValue, object, bool> filterFunc,
            IndexInfo<TDimension>[] mappings,
            Optimizations.IValueTransformation<TValue, TDimension> transformation)
        {
            if (sourceFilters == null)
            {
                throw new ArgumentNullException(nameof(sourceFilters));
            }

            if (filterFunc == null)
            {
                throw new ArgumentNullException(nameof(filterFunc));
            }

            if (mappings == null)
            {
                throw new ArgumentNullException(nameof(mappings));
            }

            var matchedValues = mappings
                .Select(item => new { key = item, value = (object) item.Value})
                .Where(b => sourceFilters.All(c => filterFunc(c, b.value)))
                .Select(b => b.value)
                .ToList();

            if (matchedValues.Any())
            {
                return FilterValue.In(matchedValues);
            }

            return null;
        }

        // Obtains aggregated distinct values from the given filters
        private IEnumerable<TDimension> GetValues<TDimension, TValue>(IEnumerable<FilterValue> fastFilters, 
            MetadataType type,
            Optimizations.IValueTransformation<TValue, TDimension> transformation, 
            IEnumerable<EFilterType> filterTypes, 
            bool  isPositiveFilterType)
        {
            // A filter takes part only when its type is one of filterTypes.
            bool IsMatched(FilterValue item) => filterTypes.Contains(item.FilterType);

            // get all values from filteres matching given types
            var listsAll = fastFilters.Where(IsMatched)
                .Select(filter =>
                {
                    // in case of boolean type we assume that all crosskey values are NOT EQUAL,
                    // so adjust corresponding filter values
                    if (type == MetadataType.Bool && !isPositiveFilterType)
                    {
                        // For negative filters on a Bool dimension, the list holds the transformed
                        // true and false values that are not among the filter's own values,
                        // instead of the filter values themselves.
                        var all = new object[] { true, false }.Cast<TValue>().ToList();

                        var transformValues = all.Select(value => transformation.Get(value));
                        return transformValues.Where(member => !filter.Values.Contains(member)).ToList();
                    }

                    // Other filters contribute each of their values, cast to TValue and passed
                    // through transformation.
                    return filter.Values.Select(value => transformation.Get((TValue)value)).ToList();
                })
                .ToList();

            // Aggregate without a seed throws on an empty sequence, so the case where no filter
            // matches returns an empty sequence here.
            if (listsAll.Count == 0)
            {
                return Enumerable.Empty<TDimension>();
            }

            // The lists are concatenated into one, and duplicates are removed with default
            // equality. The caller's HashSet then applies the dimension comparer.
            return listsAll.Aggregate((a, b) => a.Concat(b).ToList()).Distinct();
        }

        /// <summary>
        /// Keeps the parts of ranges whose rows hold one of values on an indexed dimension. Each
        /// value is binary-searched in mappings, so mappings has to be sorted by the comparer from
        /// GetComparer. A key that is found contributes its slice of the dimension's index set, and
        /// the slices are merged and then intersected with ranges.
        /// </summary>
        private IEnumerable<IndexInfo<int>> FindRowsCoreByIndexEquals<TDimension>(IndexedContainer indexedContainer,
            string dimensionId,
            IEnumerable<IndexInfo<int>> ranges, ICollection<TDimension> values)
        {

            if (indexedContainer == null)
            {
                throw new ArgumentNullException(nameof(indexedContainer));
            }

            if (dimensionId == null)
            {
                throw new ArgumentNullException(nameof(dimensionId));
            }

            if (ranges == null)
            {
                throw new ArgumentNullException(nameof(ranges));
            }

            var mappings = indexedContainer.DimensionIndexSetMappings[dimensionId] as IndexInfo<TDimension>[];
            // With no stored keys, no value can be found.
            if (mappings.Length == 0)
            {
                return Enumerable.Empty<IndexInfo<Int32>>(); // no intersections
            }

            var indexSet = indexedContainer.DimensionIndexSets[dimensionId];
            var comparer = GetComparer<TDimension>(Metadata, dimensionId);

            var indexConjunction = new List<IEnumerable<IndexInfo<Int32>>>(values.Count);
            foreach (var equalityValue in values)
            {
                int valueIndex = BinarySearch(mappings, 0, mappings.Length - 1, equalityValue, comparer);
                // Values absent from the key table add nothing.
                if (valueIndex >= 0)
                {
                    var foundValue = mappings[valueIndex];
                    // The segment covers the index set from the key's range start for the key's
                    // range length.
                    indexConjunction.Add(new ListSegment<IndexInfo<int>>(indexSet, foundValue.Range.Start, foundValue.Range.Length));
                }
            }

            // MergeSorted combines the per-value segments into one sequence before it is
            // intersected with the incoming ranges.
            var destinationRanges = indexConjunction.MergeSorted();

            return GetIntersection(ranges, destinationRanges);

        }
    }
}
