/*
 * Rewrites an object query whose many series differ mainly by single-value filters into fewer
 * queries that turn those filter keys into extra drill-downs, then folds the results back into one
 * column per original series. GetTransparedRequest first screens the request with
 * TransposeRequestFilter. TransposedLevels then derives one level of transposed keys per group of
 * series sharing the same filter keys, and TransposedParameters builds a query for every pair of
 * request drill-down prefix and level, plus an optional totals query and a paging query.
 * TransposedRequest.Join takes query/result pairs, buckets them by drill-down prefix and joins
 * each bucket. RowsIterator and RowBuilder collapse runs of rows into single rows, placing cells
 * by ColumnKey scope, and ScopesComparer is shared so filter values and row drill-down values
 * match element by element.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using IxbeDor.Insight.Common;
using IxbeDor.Insight.Common.TypeUtils;
using IxbeDor.Insight.DataDefs.Components;
using IxbeDor.Insight.DataDefs.DocumentModels;
using IxbeDor.Insight.DataProcessing;

namespace Ixbedor.Insight.Node
{
    /// <summary>
    /// Has only static members; ScopesComparer is its only shared state and is read-only once the
    /// type is initialized.
    /// </summary>
    internal static class NodeRequestTransposer
    {
        #region Static Data

        /// <summary>
        /// Two sequences are equal only when both have the same length and every pair matches under
        /// DimensionComparers.EqualityComparer; two nulls count as equal. The hash XORs each
        /// element's hash rotated right by its position, so order matters: for hashes h0 and h1 it
        /// is h0 ^ (h1 rotated right by 1).
        /// </summary>
        private static readonly IEqualityComparer<IEnumerable<object>> ScopesComparer = Comparers.Create<IEnumerable<object>>(
            (first, second) =>
            {
                // The XOR is true when both are null or both are non-null, so the negation returns
                // false exactly when one side is null and the other is not.
                if (!((first == null) ^ (second != null)))
                    return false;
                if (first == null)
                    return true;

                var firstEnumerator = first.GetEnumerator();
                var secondEnumerator = second.GetEnumerator();

                var firstRead = firstEnumerator.MoveNext();
                var secondRead = secondEnumerator.MoveNext();
                while (firstRead && secondRead)
                {
                    if (!DimensionComparers.EqualityComparer.Equals(firstEnumerator.Current, secondEnumerator.Current))
                        return false;

                    firstRead = firstEnumerator.MoveNext();
                    secondRead = secondEnumerator.MoveNext();
                }
                // Equal only if both enumerators ran out on the same step; a longer sequence with
                // a matching prefix leaves one read true and compares unequal.
                return firstRead == secondRead;
            },
            values =>
            {
                if (values == null)
                    return 0;

                var index = 0;
                var hash = 0;
                values.ForEach(item => hash ^= DimensionComparers.EqualityComparer.GetHashCode(item).RotateRight(index++));
                return hash;
            });

        #endregion

        #region Methods: Public

        /// <summary>
        /// Returns null when a blocking condition matches or no levels can be built, logging the
        /// reason if a log is given; otherwise bundles the request with the generated queries. The
        /// metric pool comes from the first series' source, which the filters require to be the
        /// same for every series.
        /// </summary>
        public static TransposedRequest GetTransparedRequest(ObjectQueryParameters parameters, Project project, LogWriter log = null)
        {
            if (parameters == null)
                throw new ArgumentNullException(nameof(parameters));
            if (project == null)
                throw new ArgumentNullException(nameof(project));

            if (!TransposeRequestFilter.IsSatisfy(parameters, log))
                return null;

            var levels = TransposedLevels(parameters);
            if (levels == null)
            {
                NodeRequestTransposer.TransposeRequestFilter.PrintSkipCondition("Can't build transpose levels", log);
                return null;
            }

            var metricId = parameters.Serieses[0].Source.ObjectId;
            var metric = project.Metrics[metricId];
            var pool = project.MetricPools[metric.ParentId];
            var metricPoolId = ObjectId.MetricPool(pool);

            // One query per pair of request drill-down prefix and level, ordered by prefix length
            // first: drill-downs d1, d2 and levels L0, L1 give (d1,L0), (d1,L1), (d1 d2,L0), (d1
            // d2,L1). Join files each result under the longest request prefix it starts with.
            var transporedParameters = Enumerable
                .Range(0, parameters.DrillDowns.Count)
                .SelectMany(idx => levels, (idx, item) => new { idx, item })
                .Select(a => new
                {
                    a.item,
                    drillDowns = parameters.DrillDowns.Take(a.idx + 1).ToList()
                })
                .Select(a => TransposedParameters(metricPoolId, parameters, a.drillDowns, a.item))
                .ToList();

            // Stays null without Totals; Join reads its Value only under the same flag check.
            DrillDownKey? totalDrillDown = null;
            if (parameters.CalculateTotalsMode.HasFlag(CalculateTotalsMode.Totals))
            {
                // The totals query keeps none of the request's own drill-downs, only the
                // transposed fields of the first level. Join later finds it by those drill-downs,
                // the first of which is the key stored in totalDrillDown.
                var totalParameter = TransposedParameters(metricPoolId, parameters, new QueryDrillDown[] { }, levels[0]);
                transporedParameters.Add(totalParameter);

                totalDrillDown = levels[0].DrillDowns.First().Key;
            }

            var transposedLevel = levels[0];
            // Every level from TransposedLevels is built with CalculateSubTotals false, so this
            // takes the value set of the widest level's first key. If that entry is the time key,
            // its set is null and PagingFilter adds no filter.
            ICollection<object> pagingFilterValues = !transposedLevel.CalculateSubTotals
                ? (ICollection<object>)transposedLevel.DrillDowns[0].Value
                : Sequence.EmptyArray<object>();
            
            var pagingFilter = transposedLevel.DrillDowns.Any()
                ? PagingFilter(metricPoolId, parameters, transposedLevel.DrillDowns[0].Key, transposedLevel, pagingFilterValues)
                : null;
            return new TransposedRequest(parameters, project, metric, transporedParameters, transposedLevel.DrillDowns.Keys, totalDrillDown, pagingFilter, log);
        }

        #endregion

        #region Methods: Private

        /// <summary>
        /// Builds a query over the metric pool with only the first request drill-down and one
        /// series whose filters are replaced by a single In filter on the given key, keeping the
        /// request's paging. Returns null when the request has no paging or no drill-downs.
        /// </summary>
        private static ObjectQueryParameters PagingFilter(ObjectId metricPoolId, ObjectQueryParameters parameters,
            DrillDownKey filter, TransposedLevel transposedLevel, ICollection<object> pagingFilterValues = null)
        {
            if (parameters == null)
                throw new ArgumentNullException(nameof(parameters));
            if (transposedLevel == null)
                throw new ArgumentNullException(nameof(transposedLevel));

            if (parameters.Paging == null || !parameters.DrillDowns.Any())
                return null;

            // Filters are cleared on the new series so that only the paging restriction below
            // applies.
            var series = new QuerySeries(parameters.Serieses[0], false);
            series.Filters.Clear();
            if (pagingFilterValues != null && pagingFilterValues.Any())
                series.Filters.Add(filter, FilterValue.In(pagingFilterValues));

            // Only the first request series is mapped; FillParameter uses this map to point
            // ordering and the top/bottom filter at the new series.
            var mapping = new Dictionary<QuerySeries, QuerySeries> { { parameters.Serieses[0], series } };
            var transposedParameters = new ObjectQueryParameters
            {
                ObjectId = metricPoolId,
                DrillDowns = { parameters.DrillDowns.First() },
                AllSerieses = { series },
                Paging = parameters.Paging
            };

            FillParameter(parameters, transposedParameters, mapping, transposedLevel);
            // FillParameter clears paging, so this query gets it back here.
            transposedParameters.Paging = parameters.Paging;

            return transposedParameters;
        }

        /// <summary>
        /// Finds a time drill-down that can replace differing series intervals. Every series needs
        /// a closed interval. Counting boundaries, no instant may occur more than twice, and
        /// exactly two may occur once, as when intervals follow end to end: T0–T1, T1–T2, T2–T3
        /// give counts 1, 2, 2, 1. One series' interval type then decides the key.
        /// </summary>
        private static DrillDownKey? ExtractTimeDrillDown(IReadOnlyList<QuerySeries> series, ObjectQueryParameters parameters)
        {
            if (series == null)
                throw new ArgumentNullException(nameof(series));
            if (parameters == null)
                throw new ArgumentNullException(nameof(parameters));

            var any = series.Any(item => !item.Interval.HasValue || !item.Interval.Value.IsClosed);
            if (any)
                return null;

            // Capacity for two boundary instants per series.
            var periodCheck = new Dictionary<DateTime, int>(series.Count * 2);

            // Returns false once an instant is seen a third time; Any then stops and the method
            // gives up.
            Func<DateTime, bool> addTime = time =>
            {
                int count;
                if (!periodCheck.TryGetValue(time, out count))
                {
                    periodCheck[time] = 1;
                }
                else
                {
                    periodCheck[time] = ++count;
                    if (count > 2)
                        return false;
                }
                return true;
            };

            var hasError = series
                .Any(item => !addTime(item.Interval.Value.Left.Value) || !addTime(item.Interval.Value.Right.Value));
            if (hasError)
                return null;

            // The two instants seen once are the outer ends of the chain; only their count is
            // checked, not their values.
            var specialTime = periodCheck
                .Where(item => item.Value == 1)
                .OrderBy(item => item.Key)
                .Select(item => item.Key)
                .ToList();

            if (specialTime.Count != 2)
                return null;

            // With more than two series the second one is checked, otherwise the first.
            var specialSeries = series[series.Count > 2 ? 1 : 0];
            var specialInterval = specialSeries.Interval.Value.ToInterval();
            var intervalType = specialInterval.GetIntervalType();

            // The series qualifies only when IntervalStart and IntervalEnd of its From, for its
            // own interval type and the request calendar, equal its From and To.
            var of = specialInterval.From.IntervalStart(intervalType, parameters.Calendar);
            var tEnd = specialInterval.From.IntervalEnd(intervalType, parameters.Calendar);

            var startOk = of == specialInterval.From;
            var endOk = tEnd == specialInterval.To;
            return startOk && endOk
                ? new DrillDownKey?(new DrillDownKey(intervalType))
                : null;
        }

        /// <summary>
        /// Derives transposed levels, or null when the series don't fit. Filters shared by every
        /// series are set aside, and each series may keep at most one FilterValue per key. The sets
        /// of remaining keys must nest, each group having one key fewer than the previous and being
        /// its subset. One level is built per group, widest first.
        /// </summary>
        private static IList<TransposedLevel> TransposedLevels(ObjectQueryParameters parameters)
        {
            if (parameters == null)
                throw new ArgumentNullException(nameof(parameters));

            var series = parameters.Serieses;

            Func<IEnumerable<KeyValuePair<DrillDownKey, FilterValue>>, ItemMultiDictionary<DrillDownKey, FilterValue>> toMultiDictionary =
                source =>
                {
                    var result = new ItemMultiDictionary<DrillDownKey, FilterValue>();
                    foreach (var item in source)
                        result.Add(item.Key, item.Value);

                    return result;
                };

            // Pairs of key and FilterValue present in every series. They are drawn from series[0],
            // which always answers true, so AllEqual holds only when every series contains the
            // pair. They end up in each level's DimensionIdsFilters and become query-wide filters
            // in FillParameter.
            var exclude = toMultiDictionary(series[0].Filters
                .SelectMany(itemFilters => itemFilters.Value, (itemFilters, itemFilter) => new { itemFilters.Key, itemFilter })
                .Where(a => series.AllEqual(x => x.Filters.ContainsKey(a.Key) && x.Filters[a.Key].Contains(a.itemFilter)))
                .Select(a => Pair.Create(a.Key, a.itemFilter)));

            // Strips the shared pairs from a series' filters, returning the series' own map when
            // nothing is shared; memoizing lets the repeated calls below reuse each series'
            // result.
            Func<QuerySeries, ItemMultiDictionary<DrillDownKey, FilterValue>> filterSelector = column =>
            {
                if (exclude.Any())
                    return toMultiDictionary(column.Filters
                        .SelectMany(itemFilters => itemFilters.Value, (itemFilters, itemFilter) => new { itemFilters.Key, itemFilter })
                        .Where(a => !exclude.ContainsKey(a.Key) || !exclude[a.Key].Contains(a.itemFilter))
                        .Select(a => Pair.Create(a.Key, a.itemFilter)));

                return column.Filters;
            };

            var seriesFilters = filterSelector.Memoize();
            // A key left with two or more FilterValues can't map to a single drill-down value.
            if (series.Any(item => seriesFilters(item).Any(filter => filter.Value.Count > 1)))
                return null;

            // One extra slot when a series has no own filter, since it forms a group with an empty
            // key set. Key sets {A,B}, {A} and {} give 2 + 1 = 3 allowed groups.
            var maxFiltersCount = series.Max(item => seriesFilters(item).Count);
            var hasEmptyFilter = series.Any(item => seriesFilters(item).Count == 0);
            if (hasEmptyFilter)
                ++maxFiltersCount;

            // Series are grouped by their set of own filter keys, largest set first; the set
            // comparer makes {A,B} and {B,A} one group.
            var groups = series
                .GroupBy(item => seriesFilters(item).Keys.ToHashSet(), Comparers.CreateSetComparer<DrillDownKey>())
                .OrderByDescending(item => item.Key.Count)
                .ToList();
            if (groups.Count > maxFiltersCount)
            {
                // Can't transpose
                return null;
            }

            // Collects the one key each group adds over the next smaller group, then the smallest
            // group's keys, and the list is reversed afterwards. Groups {A,B} and {A} give [B, A],
            // reversed to [A, B], so keys shared by more groups come first.
            var drillDownKeys = new List<DrillDownKey>();

            if (groups.Count == 1)
            {
                drillDownKeys.AddRange(groups[0].Key);
            }
            else
            {
                for (int i = 0; i < groups.Count - 1; i++)
                {
                    var current = groups[i].Key;
                    var lower = groups[i + 1].Key;
                    // Each step must drop exactly one key and keep the rest, otherwise the groups
                    // can't nest as levels; this also guarantees Single below finds one key.
                    if (current.Count - 1 != lower.Count || !lower.IsSubsetOf(current))
                        return null;

                    var itemsNotCommon = current.Except(lower).Single();
                    drillDownKeys.Add(itemsNotCommon);
                }
                drillDownKeys.AddRange(groups[groups.Count - 1].Key);
            }
            // Normalize order - group will set the ordering properly
            drillDownKeys.Reverse();

            DrillDownKey? timeExlusion = null;
            // Differing intervals are folded into a time drill-down placed first in the key order;
            // if none can be found, the request is not transposed.
            if (!series.AllEqual(item => item.Interval))
            {
                timeExlusion = ExtractTimeDrillDown(series, parameters);
                if (!timeExlusion.HasValue)
                {
                    return null;
                }
                drillDownKeys.Insert(0, timeExlusion.Value);
            }

            // Refuses when any transposed key, the time key included, is already a request
            // drill-down. It also refuses when a series has no own filters and either the request
            // has several drill-downs or more than one series shares that empty key set, which is
            // then the last, smallest group.
            var hasDrillDown = drillDownKeys.Any(item => parameters.DrillDowns.Contains(item));
            var hasProblem = hasDrillDown
                || hasEmptyFilter && (parameters.DrillDowns.Count > 1 || groups[groups.Count - 1].Count() > 1);
            if (hasProblem)
            {
                // Can't transpose there - inner transposing is not supported
                return null;
            }

            // For each key, the set of first values of its single FilterValue across all series.
            // Three series filtering A on x, y and x give A → {x, y}.
            var filterValues = (from item in series
                                from filters in seriesFilters(item)
                                let filterValue = filters.Value[0]
                                group filterValue.Values[0] by filters.Key into gr
                                select new { gr, valuesHash = new HashSet<object>(gr) })
                .ToDictionary(a => a.gr.Key, a => a.valuesHash);

            // join results 
            var drillDownLevels = new List<TransposedLevel>(maxFiltersCount);
            // Levels follow group order, so levels[0] is the group with the most keys, which
            // GetTransparedRequest uses for totals, paging and AdditionalDrillDowns.
            foreach (var group in groups)
            {
                // Keys keep the drillDownKeys order, so every level's transposed drill-downs
                // appear in the same relative order as ColumnKey scopes built from
                // AdditionalDrillDowns.
                var keys = drillDownKeys.Where(name => @group.Key.Contains(name));
                var drillDowns = keys.Select(name => new { name, scope = name })
                    .Select(a => Pair.Create(a.scope, filterValues[a.name]))
                    .ToOrderedDictionary();
                // The time key carries a null value set and goes last; TransposedParameters checks
                // IsTimed before touching that set.
                if (timeExlusion.HasValue)
                {
                    drillDowns.Add(timeExlusion.Value, null);
                }
                drillDownLevels.Add(new TransposedLevel(drillDowns, false, exclude));
            }

            return drillDownLevels;
        }

        /// <summary>
        /// Builds one sub-query: the given request drill-downs followed by the level's drill-downs,
        /// and a single series with its filters replaced by an In filter per non-time key. The
        /// series interval is set to the request's time interval, so differing series intervals
        /// come back as values of the time drill-down instead.
        /// </summary>
        private static ObjectQueryParameters TransposedParameters(ObjectId metricPoolId, ObjectQueryParameters parameters, ICollection<QueryDrillDown> drillDowns, TransposedLevel transposedLevel)
        {
            if (parameters == null)
                throw new ArgumentNullException(nameof(parameters));
            if (drillDowns == null)
                throw new ArgumentNullException(nameof(drillDowns));
            if (transposedLevel == null)
                throw new ArgumentNullException(nameof(transposedLevel));

            var series = new QuerySeries(parameters.Serieses[0], true);
            series.Filters.Clear();

            // IsTimed is tested first, so a time key's null value set is never enumerated; a key
            // with an empty set gets no filter.
            foreach (var item in transposedLevel.DrillDowns
                .Where(item => !item.Key.IsTimed && item.Value.Any())
                .Select(item => Pair.Create(item.Key, FilterValue.In(item.Value))))
            {
                series.Filters.Add(item.Key, item.Value);
            }

            series.Interval = parameters.TimeInterval;
            var transposedDrillDowns = transposedLevel.DrillDowns.Select(item => new QueryDrillDown(item.Key)).ToList();
            // FillParameter runs after this initializer and sets CalculateSubTotals to false and
            // Paging to default on the result.
            var transposedParameters = new ObjectQueryParameters()
            {
                ObjectId = metricPoolId,
                DrillDowns = { drillDowns.Concat(transposedDrillDowns) },
                AllSerieses = { series },
                CalculateSubTotals = transposedLevel.CalculateSubTotals,
                Paging = transposedLevel.CalculateSubTotals ? parameters.Paging : default(PagingOptions)
            };

            var mapping = new Dictionary<QuerySeries, QuerySeries> { { parameters.Serieses[0], series } };

            FillParameter(parameters, transposedParameters, mapping, transposedLevel);

            return transposedParameters;
        }

        /// <summary>
        /// Copies request-wide settings onto a generated query and rewrites references to request
        /// series through seriesMapping. Filters shared by all series, set aside in the level,
        /// become DimensionIdFilters for dimension and time keys and CustomIdFilters for the rest.
        /// Each query leaves here unpaged, with no subtotals or totals.
        /// </summary>
        private static void FillParameter(
            ObjectQueryParameters parameters,
            ObjectQueryParameters transposed,
            IDictionary<QuerySeries, QuerySeries> seriesMapping,
            TransposedLevel transposedLevel)
        {
            if (parameters == null)
                throw new ArgumentNullException(nameof(parameters));
            if (transposed == null)
                throw new ArgumentNullException(nameof(transposed));
            if (transposedLevel == null)
                throw new ArgumentNullException(nameof(transposedLevel));

            // The top/bottom filter must name a series present in seriesMapping, or the indexer
            // throws KeyNotFoundException.
            if (parameters.DrillDownFilter != null)
            {
                var filter = parameters.DrillDownFilter;
                var series = seriesMapping[filter.Series];
                transposed.DrillDownFilter = new TopBottomFilter(filter.FilterType, filter.Count, 0, filter.DrillDown, series, filter.HasValues, filter.Values);
            }

            var orderBy = new List<KeyValuePair<IQueryColumn, SortOptions>>();
            // Sort entries on request series are kept only when that series is mapped, now
            // pointing at its copy; entries on other column kinds are kept unchanged.
            foreach (var item in parameters.OrderBy)
            {
                var series = item.Key as QuerySeries;
                if (series != null)
                {
                    QuerySeries mapped;
                    if (seriesMapping.TryGetValue(series, out mapped))
                        orderBy.Add(Pair.Create<IQueryColumn, SortOptions>(mapped, item.Value));
                }
                else
                    orderBy.Add(item);
            }

            var orderBySeries = new List<KeyValuePair<DrillDownKey, QuerySeries>>();
            // Every OrderBySeries entry is pointed at the first mapped series; the generated
            // queries each carry one series, and the mappings built here always hold one entry.
            var mappedSeries = seriesMapping.First().Value;
            foreach (var item in parameters.OrderBySeries)
            {
                orderBySeries.Add(Pair.Create<DrillDownKey, QuerySeries>(item.Key, mappedSeries));
            }

            transposed.SourceId = parameters.SourceId;
            transposed.ComponentName = parameters.ComponentName;
            transposed.Locale = parameters.Locale;
            transposed.OrderBy.AddRange(orderBy);
            transposed.OrderBySeries.Add(orderBySeries);
            transposed.DimensionIdFilters.Add(parameters.DimensionIdFilters);
            // Dimension and time keys are stored by DimensionId, other keys keep their
            // DrillDownKey in CustomIdFilters.
            transposed.DimensionIdFilters.Add(transposedLevel.DimensionIdsFilters
                .Where(item => item.Key.IsDimension || item.Key.IsTimed)
                .Select(item => Pair.Create(item.Key.DimensionId, item.Value)));
            transposed.CustomIdFilters.Add(transposedLevel.DimensionIdsFilters
                .Where(item => !item.Key.IsDimension && !item.Key.IsTimed));
            transposed.FinalFilters.Add(parameters.FinalFilters);
            transposed.UserFilters.Add(parameters.UserFilters);
            transposed.TimeDimensionId = parameters.TimeDimensionId;
            transposed.TimeInterval = parameters.TimeInterval;
            transposed.AllowNullsInDimensionValues = parameters.AllowNullsInDimensionValues;
            transposed.UseFullJoinForResults = parameters.UseFullJoinForResults;
            transposed.CalculateSubTotals = false;
            transposed.CalculateTotalsMode = CalculateTotalsMode.None;
            transposed.DisplayRecordsOnLatestLevel = parameters.DisplayRecordsOnLatestLevel;
            transposed.EmptyDimensionValue = parameters.EmptyDimensionValue;
            transposed.Calendar = parameters.Calendar;
            transposed.CustomCalendar = parameters.CustomCalendar;
            transposed.MetricIdForDrillDownToRecords = parameters.MetricIdForDrillDownToRecords;
            transposed.Paging = default(PagingOptions);
            transposed.Parameters.AddRange(parameters.Parameters);
            transposed.ProcessFilters.Add(parameters.ProcessFilters);
            transposed.MetricIntervalOptions = parameters.MetricIntervalOptions;
            transposed.ShowAllDimensionValues = parameters.ShowAllDimensionValues;
            transposed.ShowAllTimeIntervals = parameters.ShowAllTimeIntervals;
        }
        #endregion

        #region Nested Types

        /// <summary>
        /// Holds the original request with the generated queries and merges their results.
        /// AdditionalDrillDowns are the widest level's transposed keys; TotalDrillDown and
        /// PagingFilter may be null.
        /// </summary>
        internal sealed class TransposedRequest
        {
            #region C-tor

            public TransposedRequest(
                ObjectQueryParameters parameters, Project project, Metric metric,
                IList<ObjectQueryParameters> transposedParameters, IList<DrillDownKey> additionalDrillDowns,
                DrillDownKey? totalDrillDown = null, ObjectQueryParameters pagingFilter = null, LogWriter log = null)
            {
                if (parameters == null)
                    throw new ArgumentNullException(nameof(parameters));
                if (project == null)
                    throw new ArgumentNullException(nameof(project));
                if (metric == null)
                    throw new ArgumentNullException(nameof(metric));
                if (transposedParameters == null)
                    throw new ArgumentNullException(nameof(transposedParameters));
                if (additionalDrillDowns == null)
                    throw new ArgumentNullException(nameof(additionalDrillDowns));

                Parameters = parameters;
                Project = project;
                TransposedParameters = transposedParameters.AsReadOnly();
                AdditionalDrillDowns = additionalDrillDowns.AsReadOnly();
                TotalDrillDown = totalDrillDown;
                PagingFilter = pagingFilter;
                Metric = metric;
                Log = log;
            }
            #endregion

            #region Properties: Public

            public ObjectQueryParameters Parameters { get; }

            public Project Project { get; }

            public ReadOnlyCollection<DrillDownKey> AdditionalDrillDowns { get; }

            public DrillDownKey? TotalDrillDown { get; }

            public ReadOnlyCollection<ObjectQueryParameters> TransposedParameters { get; private set; }

            public ObjectQueryParameters PagingFilter { get; private set; }

            #endregion

            #region Properties: Private

            private Metric Metric { get; }

            private LogWriter Log { get; }

            #endregion

            #region Methods: Public

            /// <summary>
            /// Merges sub-results into one table shaped like the original request. Results sharing
            /// a request drill-down prefix are joined, then rows that differ only in transposed
            /// drill-downs are folded into one row with a cell per original series. totalRowsCount
            /// is passed to the table as given.
            /// </summary>
            public ResultTable Join(IList<KeyValuePair<ObjectQueryParameters, ResultTable>> subResults, int? totalRowsCount)
            {
                if (subResults == null)
                    throw new ArgumentNullException(nameof(subResults));

                // Compares position by position, so it tests for a prefix: keys [d1] match [d1, A]
                // but not [A, d1].
                Func<IList<QueryDrillDown>, IList<DrillDownKey>, bool> isSubset = (source, startFrom) =>
                    startFrom.Count <= source.Count && !startFrom.Where((item, i) => item != source[i].Key).Any();

                // One bucket per request drill-down prefix, shortest first; each maps a
                // sub-result's full drill-down keys to its rows.
                var drillDownsFillers = new OrderedDictionary<ItemCollection<DrillDownKey>, IDictionary<ItemCollection<DrillDownKey>, ItemCollection<ResultRow>>>();
                for (var index = 0; index < Parameters.DrillDowns.Count; index++)
                {
                    var drillDown = Parameters.DrillDowns.Take(index + 1)
                        .Select(item => item.Key)
                        .ToItemCollection();

                    drillDownsFillers.Add(drillDown, new Dictionary<ItemCollection<DrillDownKey>, ItemCollection<ResultRow>>());
                }

                foreach (var tuple in subResults)
                {
                    // Tried from the longest prefix down, because a query on d1, d2 also starts
                    // with d1. The totals query starts with transposed keys, which
                    // TransposedLevels never lets equal request drill-downs, so it fits no bucket.
                    // Two sub-results with the same drill-down keys make Add throw.
                    for (var index = drillDownsFillers.Count - 1; index >= 0; index--)
                    {
                        if (isSubset(tuple.Key.DrillDowns, drillDownsFillers[index].Key))
                        {
                            var drillDownsTemplate = tuple.Key.DrillDowns
                                .Keys()
                                .ToItemCollection();
                            drillDownsFillers[index].Value.Add(drillDownsTemplate, tuple.Value.GetRows().ToItemCollection());
                            break;
                        }
                    }
                }
                var columnsIndex = 0;

                // One column per request series, indexed in order; RowBuilder writes each cell at
                // its column's Index.
                var columns = Parameters.Serieses
                    .Select(item => new ColumnKey(Parameters.TimeInterval, Metric, AdditionalDrillDowns, item, columnsIndex++))
                    .ToList();

                // Each bucket is joined with JoinResults and rotated with its prefix length as key
                // count, so only the request drill-downs remain as row keys.
                var resultRows = drillDownsFillers
                    .Select(item => Pair.Create(item.Key, ResultProcessing.JoinResults(item.Value, false)))
                    .Select(item => Pair.Create(item.Key, RotateResult(item.Value, columns, item.Key.Count)))
                    .ToDictionary();

                IList<ResultCell> totals = null;
                if (Parameters.CalculateTotalsMode.HasFlag(CalculateTotalsMode.Totals))
                {
                    var key = TotalDrillDown.Value;
                    // First throws if no sub-result has exactly the transposed drill-downs, so the
                    // totals query must have been run whenever Base totals are requested.
                    var rows = subResults.Where(item => item.Key.DrillDowns.Keys().SequenceEqual(AdditionalDrillDowns) && item.Key.DrillDowns.First().Key == key)
                        .Select(item => item.Value.GetRows().ToList())
                        .First();

                    // Key count 0 puts every totals row in one run, giving a single row whose
                    // cells are the per-series totals.
                    totals = RotateResult(rows, columns, 0).First().Values;
                }

                // The rotated buckets go in as partial rows, and Process finishes the table using
                // the original request's parameters.
                var sr = new ResultTable(null, totals, null, null, totalRowsCount);

                sr.PartialRows.Add(resultRows.AsEnumerable());

                var processingParameters = new ResultProcessingParameters(Parameters, Project, false, log: Log);
                return ResultProcessing.Process(sr, processingParameters);
            }

            #endregion

            #region Methods: Private

            /// <summary>
            /// Turns each run of rows sharing their first keyCount drill-down values into one row.
            /// Runs are formed from adjacent rows, so rows with equal keys must be next to each
            /// other in the input.
            /// </summary>
            private static ItemCollection<ResultRow> RotateResult(IList<ResultRow> rows, IList<ColumnKey> columns, int keyCount)
            {
                if (rows == null)
                    throw new ArgumentNullException(nameof(rows));
                if (columns == null)
                    throw new ArgumentNullException(nameof(columns));

                var builder = new RowBuilder(columns, keyCount);
                var iterator = new RowsIterator(rows, keyCount);

                var result = new ItemCollection<ResultRow>();
                while (iterator.Read())
                {
                    var row = builder.GetRow(iterator.Current);
                    result.Add(row);
                }

                return result;
            }
            #endregion
        }

        /// <summary>
        /// One transposed level: its drill-down keys in order with the values the series filtered
        /// on (null for the time key), and the filters shared by every series.
        /// </summary>
        private sealed class TransposedLevel
        {
            public TransposedLevel(IOrderedDictionary<DrillDownKey, HashSet<object>> drillDowns, bool calculateSubTotals,
                ItemMultiDictionary<DrillDownKey, FilterValue> dimensionsIdFilters = null)
            {
                if (drillDowns == null)
                    throw new ArgumentNullException(nameof(drillDowns));

                DrillDowns = drillDowns;
                CalculateSubTotals = calculateSubTotals;
                DimensionIdsFilters = dimensionsIdFilters ?? new ItemMultiDictionary<DrillDownKey, FilterValue>();
            }

            #region Properties: Public

            public IOrderedDictionary<DrillDownKey, HashSet<object>> DrillDowns { get; }

            public ItemMultiDictionary<DrillDownKey, FilterValue> DimensionIdsFilters { get; }

            public bool CalculateSubTotals { get; }

            #endregion
        }

        /// <summary>
        /// Walks a row list in runs of adjacent rows that are equal on their first keyCount
        /// drill-downs, exposing the current run as the half-open range from StartIndex to
        /// EndIndex.
        /// </summary>
        private sealed class RowsIterator
        {
            #region Constants

            private readonly IEqualityComparer<ResultRow> RowsComparer;
            private readonly IList<ResultRow> Rows;
            #endregion

            #region State

            private int StartIndex;
            private int EndIndex;
            #endregion

            #region C-tor

            public RowsIterator(IList<ResultRow> rows, int keyCount)
            {
                if (rows == null)
                    throw new ArgumentNullException(nameof(rows));
                if (keyCount < 0)
                    throw new ArgumentOutOfRangeException(nameof(keyCount));

                Rows = rows;
                RowsComparer = CreateComparer(keyCount);
            }
            #endregion

            #region Properties: Public

            /// <summary>
            /// Lazy: the indices are read when enumerated, so a run must be consumed before the
            /// next Read.
            /// </summary>
            public IEnumerable<ResultRow> Current
            {
                get
                {
                    for (var i = StartIndex; i < EndIndex; i++)
                        yield return Rows[i];
                }
            }

            #endregion

            #region Properties: Private

            private bool CanRead => EndIndex < Rows.Count;
            #endregion

            #region Methods: Public

            /// <summary>
            /// Starts a run at the first unread row and extends it while rows match that row. Keys
            /// (a,x), (a,y), (b,x) with keyCount 1 give runs [0,2) and [2,3); keyCount 0 gives one
            /// run of all rows; an empty list gives none.
            /// </summary>
            public bool Read()
            {
                if (CanRead)
                {
                    StartIndex = EndIndex++;
                    var startRow = Rows[StartIndex];

                    while (EndIndex < Rows.Count && RowsComparer.Equals(startRow, Rows[EndIndex]))
                        EndIndex++;

                    return true;
                }
                return false;
            }

            public void Reset()
            {
                StartIndex = 0;
                EndIndex = 0;
            }

            private static IEqualityComparer<ResultRow> CreateComparer(int keyCount)
            {
                Func<ResultRow, ResultRow, bool> rowsEquals = (row1, row2) =>
                {
                    for (var i = 0; i < keyCount; i++)
                    {
                        if (!row1.DrillDowns[i].Equals(row2.DrillDowns[i]))
                            return false;
                    }
                    return true;
                };

                Func<ResultRow, int> getRowHashCode = row =>
                {
                    var result = 13;
                    for (var i = 0; i < keyCount; i++)
                    {
                        // The shift count is 3 + i, because + binds tighter than <<; Read uses
                        // only Equals.
                        result ^= row.DrillDowns[i].GetHashCode() << 3 + i;
                    }

                    return result;
                };

                return Comparers.Create(rowsEquals, getRowHashCode);
            }
            #endregion
        }

        /// <summary>
        /// Builds one output row from a run. Columns are grouped by their scope values, and each
        /// input row's drill-down values after the first DrillDownsCount pick the columns that
        /// receive its first value.
        /// </summary>
        private sealed class RowBuilder
        {
            #region Constants

            private readonly int ColumnValuesCount;
            private readonly int DrillDownsCount;
            private readonly ReadOnlyDictionary<IEnumerable<object>, IList<ColumnKey>> Columns;
            #endregion

            #region C-tor

            public RowBuilder(IEnumerable<ColumnKey> columns, int drillDownsCount)
            {
                if (columns == null)
                    throw new ArgumentNullException(nameof(columns));
                if (drillDownsCount < 0)
                    throw new ArgumentOutOfRangeException(nameof(drillDownsCount));

                DrillDownsCount = drillDownsCount;

                // ScopesComparer lets a lazily built sequence of row values find the matching
                // list. Columns whose series have equal scopes share one list, so one input row
                // can fill several cells.
                var result = new Dictionary<IEnumerable<object>, IList<ColumnKey>>(ScopesComparer);
                foreach (var item in columns)
                {
                    IList<ColumnKey> existColumns;
                    if (!result.TryGetValue(item.Scopes.Values, out existColumns))
                    {
                        existColumns = new List<ColumnKey>();
                        result[item.Scopes.Values] = existColumns;
                    }
                    existColumns.Add(item);
                }
                Columns = result.AsReadOnly();

                // Total number of columns; each ColumnKey.Index must fall below it.
                ColumnValuesCount = Columns.Sum(item => item.Value.Count);
            }
            #endregion

            #region Methods: Public

            public ResultRow GetRow(IEnumerable<ResultRow> rows)
            {
                if (rows == null)
                    throw new ArgumentNullException(nameof(rows));

                var values = new ResultCell[ColumnValuesCount];

                ResultRow lastRow = null;
                foreach (var row in rows)
                {
                    // The trailing drill-down values are the transposed ones. A level with fewer
                    // keys yields a shorter sequence, matching columns whose series lack filters
                    // on the missing keys. Rows matching no column are ignored; each generated
                    // query has one series, so Values[0] is the only value.
                    var scopes = row.DrillDowns
                        .Skip(DrillDownsCount)
                        .Select(scope => (object)scope.Value);

                    IList<ColumnKey> columns;
                    if (Columns.TryGetValue(scopes, out columns))
                    {
                        foreach (var column in columns)
                            values[column.Index] = row.Values[0];
                    }
                    lastRow = row;
                }

                // Rows in a run share their leading drill-downs, so the last one supplies them,
                // and an empty run gives null drill-downs. Cells that no row filled become
                // ResultCell.Empty.
                var drillDowns = lastRow?.DrillDowns.Take(DrillDownsCount);
                var resultValues = values
                    .Select(item => item ?? ResultCell.Empty);

                return new ResultRow(drillDowns, resultValues);
            }
            #endregion
        }
        /// <summary>
        /// Describes the column an original series becomes: its Index and, for each transposed key
        /// the series is filtered on, the value it filtered on.
        /// </summary>
        private sealed class ColumnKey
        {
            #region C-tors

            public ColumnKey(DateTimeRange interval, IDimensionItemsHolder document, IList<DrillDownKey> drillDowns, QuerySeries series, int index)
            {
                if (document == null)
                    throw new ArgumentNullException(nameof(document));
                if (drillDowns == null)
                    throw new ArgumentNullException(nameof(drillDowns));
                if (series == null)
                    throw new ArgumentNullException(nameof(series));

                var dimensions = document.Dimensions();

                // For a non-time key, the first value of the series' first FilterValue, converted
                // to the key's metadata kind when possible and kept raw otherwise; null when the
                // series has no filter on the key.
                Func<DrillDownKey, object> getFilterValue = column =>
                {
                    if (!column.IsTimed)
                    {
                        ItemCollection<FilterValue> values;
                        if (series.Filters.TryGetValue(column, out values))
                        {
                            var controlValue = values[0];
                            var metadataType = DrillDownTypes.GetMetadataType(column, dimensions);
                            object converted;
                            return !ValueConverter.TryConvertValue(controlValue.Values[0], metadataType.Kind, out converted)
                                ? controlValue.Values[0]
                                : converted;
                        }
                        return null;
                    }
                    // For the time key, the series interval only when it differs from the request
                    // interval; equal intervals give null, which drops the key.
                    return series.Interval != interval
                        ? series.Interval
                        : null;
                };

                // Keys with a null value are left out, so the scope follows the drillDowns order
                // with gaps closed, matching the trailing drill-downs of the level query for that
                // series' group.
                Scopes = drillDowns.Select(item => new { item, value = getFilterValue(item) })
                    .Where(a => a.value != null)
                    .Select(a => Pair.Create(a.item, a.value))
                    .ToOrderedDictionary()
                    .AsReadOnly();

                Index = index;
            }
            #endregion

            #region Properties: Public

            public int Index { get; }

            public ReadOnlyOrderedDictionary<DrillDownKey, object> Scopes { get; }
            #endregion

            #region State
            private int? HashCode;

            public override int GetHashCode()
            {
                // The hash is computed once from the scope values and cached.
                return HashCode ?? (HashCode = ScopesComparer.GetHashCode(Scopes.Values)).Value;
            }
            #endregion
        }

        /// <summary>
        /// Holds the conditions that block transposing; each checker returns true when the request
        /// must not be transposed.
        /// </summary>
        private static class TransposeRequestFilter
        {
            #region Nested Types

            private sealed class Filter
            {
                #region C-tor

                public Filter(Func<ObjectQueryParameters, bool> checker, string condition)
                {
                    if (checker == null)
                        throw new ArgumentNullException(nameof(checker));
                    if (condition == null)
                        throw new ArgumentNullException(nameof(condition));

                    Condition = condition;
                    Checker = checker;
                }
                #endregion

                #region Properties: Public

                public string Condition { get; }

                private Func<ObjectQueryParameters, bool> Checker { get; }
                #endregion

                #region Methods: Public

                public bool IsSatisfy(ObjectQueryParameters parameters)
                {
                    return Checker(parameters);
                }
                #endregion
            }
            #endregion

            #region Static Data
            private static readonly ReadOnlyCollection<Filter> Filters = BuildFilters();
            #endregion

            #region Methods: Public

            public static bool IsSatisfy(ObjectQueryParameters parameters, LogWriter log = null)
            {
                if (parameters == null)
                    throw new ArgumentNullException(nameof(parameters));

                // Conditions are tried in list order and stop at the first match, whose text is
                // logged; the request passes only when none matches.
                var invalidFilter = Filters.FirstOrDefault(item => item.IsSatisfy(parameters));

                if (invalidFilter != null)
                    PrintSkipCondition(invalidFilter.Condition, log);
                return (invalidFilter == null);
            }

            public static void PrintSkipCondition(string condition, LogWriter log = null)
            {
                if (condition == null)
                    throw new ArgumentNullException(nameof(condition));

                log?.Print("Can't make optimize transpose request. Cause: {0}", condition);
            }
            #endregion

            #region Methods: Private

            /// <summary>
            /// Blocks cover, among others: no drill-downs, paging with a time drill-down, metric
            /// groups, history on a series, process filters, and series that differ in summary
            /// type, source, mandatory flag, fill type or result filter. Five or fewer series also
            /// block, so only requests with at least six series are transposed.
            /// </summary>
            private static ReadOnlyCollection<Filter> BuildFilters()
            {
                return new List<Filter>
                {
                    new Filter(parameters => parameters.IsTransposingDisabled, "parameters.IsTransposingDisabled"),
                    new Filter(parameters => !parameters.Serieses.AllEqual(item => item.Source.ObjectId), 
                        "!parameters.Serieses.AllEqual(item => item.Source.ObjectId)"),
                    new Filter(parameters => parameters.DrillDowns.Count < 1, "parameters.DrillDowns.Count < 1"),
                    new Filter(
                        parameters => parameters.Paging != null && parameters.DrillDowns.Any(item => item.Key.IsTimed),
                        "parameters.Paging != null && parameters.DrillDowns.Any(item => item is ColumnTimeDrillDown)"),
                    new Filter(parameters => parameters.MetricGroups.Any(),
                        "parameters.MetricGroups.Any()"),
                    new Filter(parameters => parameters.Serieses.Any(item => item.History != null),
                        "parameters.Results.Any(item => item.History != null)"),
                    new Filter(parameters => !parameters.Serieses.AllEqual(item => item.SummaryType),
                        "!parameters.Results.AllEqual(item => item.SummaryType)"),
                    new Filter(parameters => !parameters.Serieses.AllEqual(item => item.IsMandatory),
                        "!parameters.Results.AllEqual(item => item.IsMandatory)"),
                    new Filter(parameters => !parameters.Serieses.AllEqual(item => item.AbsentValuesFillType),
                        "!parameters.Results.AllEqual(item => item.AbsentValuesFillType)"),
                    new Filter(parameters => !parameters.Serieses.AllEqual(item => item.Source.ObjectId),
                        "!parameters.Results.AllEqual(item => item.Source.ObjectId)"),
                    new Filter(parameters => !parameters.Serieses.AllEqual(item => item.ResultFilter),
                        "!parameters.Results.AllEqual(item => item.ResultFilter)"),
                    new Filter(SeriesFiltersCheck,
                        "Parameters.Results has filters that contains more than 1 values or with type isn't WhereIn or Equals"),
                    new Filter(parameters => parameters.Serieses.Count <= 5,
                       "parameters.Serieses.Count <= 5"),
                    new Filter(parameters => parameters.Serieses.Any(item => item.Filters.Any(set => set.Key.IsProcess)),
                       "New series filters are not supported for request transposing"),
                }
                .ToReadOnlyList();
            }

            /// <summary>
            /// True when some series filter key holds more than one FilterValue, or a single one
            /// with several values whose type is neither Between nor WhereIn. A single-value filter
            /// passes whatever its type.
            /// </summary>
            private static bool SeriesFiltersCheck(ObjectQueryParameters parameters)
            {
                if (parameters == null)
                    throw new ArgumentNullException(nameof(parameters));

                return parameters.Serieses
                        .SelectMany(item => item.Filters.Values)
                        .Where(item => (item.Count > 1 || (item.Count == 1
                        && !(item[0].Values.Count == 1 || item[0].FilterType == EFilterType.Between
                        || item[0].FilterType == EFilterType.WhereIn)))).Any();
            }
            #endregion
        }
        #endregion
    }
}
