/*
 * Builds the query that reads metric results for one drill-down level, choosing between a stored
 * first-level table, a plain join of per-aggregation metric results, or a grouped join that may
 * reuse additive results. ResultsQuery is the entry point. It checks whether the requested
 * drill-downs reach the full depth of Parameters.DrillDowns and whether any result or final filter
 * applies, then delegates to the other methods. GetResults and the general path turn
 * MetricResultKeys into MetricResults, which JoinResultsQuery combines. FirstDrillDownResult is
 * state shared across calls: the first call that needs it creates and stores it, and later calls
 * reuse it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using IxbeDor.Insight.Common;
using IxbeDor.Insight.DBCore;
using IxbeDor.Insight.DBCore.SqlLayer;
namespace IxbeDor.Insight.DataProcessing
{
    // This class is a thread unsafe.
    internal sealed partial class MetricReadersQueryBuilder
    {
        // This query expects data that corresponds to ReaderParameters and contains all given columns and drilldowns.
        // Note: If skipPaging is true the caller must take care about ordering.
        private MetricMultiQuery ResultsQuery(IReadOnlyDictionary<ColumnAggregation, MetricResultKey> keys,
            CalculateTotalsMode totalsMode, IEnumerable<ColumnDrillDown>? drilldowns = null,
            bool skipPaging = false, bool skipAbsentValues = false)
        {
            if (keys == null) throw new ArgumentNullException(nameof(keys));

            // A list passed in is used as is, and any other sequence is copied once, so Count and
            // the repeated Any calls below don't re-enumerate it.
            var currentDrillDowns = (drilldowns == null) 
                                        ? EmptyDrillDowns
                                        : drilldowns as IReadOnlyList<ColumnDrillDown> ?? drilldowns.ToList();
            // True when fewer levels are requested than the parameters define, i.e. a subtotal
            // level. For example, with three configured drill-downs and one requested it is true;
            // with three requested it is false.
            bool currentTotal = currentDrillDowns.Count < Parameters.DrillDowns.Count;
            // One flag per series. It is set when the series has a result filter on a translation
            // table that applies here: at every level when no drill-down is requested, otherwise
            // only when a requested drill-down uses the same translation object.
            var filterTranslation = Parameters.Series.Select(item => item.ResultFilter != null
                                                                     && item.IsTranslationTable()
                                                                     && (currentDrillDowns.Count < 1
                                                                         || currentDrillDowns.Any(d => d?.Translation.ObjectId == item.Translation.ObjectId)))
                                              .ToList();
            // Any key-level result filter, any final filter or any applicable translation filter
            // means rows must be restricted by computed metric values, and that drives the branch
            // choice below.
            bool filterByMetricResult = keys.Keys.Any(item => item.ResultFilter != null)
                                        || Parameters.FinalFilters.Any()
                                        || filterTranslation.Any(v => v);

            MetricMultiQuery query;
            if (!currentTotal)
            {
                var results = GetResults(keys);
                // At full depth, filtering with totals or with several levels goes through the
                // stored first-level table so deeper levels follow the filtered first level.
                // Otherwise the results are joined ungrouped.
                if (filterByMetricResult 
                    && (Parameters.CalculateTotals || currentDrillDowns.Count > 1))
                {
                    query = GetResultsQueryByFirstDrilldownResult(keys, results, currentDrillDowns,
                                                                  skipPaging, skipAbsentValues);
                }
                else
                {
                    query = JoinResultsQuery(results, currentDrillDowns, weights: false, group: false,
                                             skipAbsentValues);
                    if (!skipPaging)
                        query = ApplyPaging(query);
                }
            }
            else if (filterByMetricResult
                && currentDrillDowns.Count <= 1
                && totalsMode == CalculateTotalsMode.Totals)
            {
                // The first drill-down result is reused when present; with no drill-down at all
                // it collapses into the grand total, otherwise it is not grouped.
                if (FirstDrillDownResult != null)
                {
                    query = GetResultsQueryFromResult(keys, FirstDrillDownResult,
                                                      totals: currentDrillDowns.Any() ? (bool?) null : true,
                                                      skipAbsentValues);
                    // The requested drill-downs are recorded on the returned query, because the
                    // stored table alone does not carry them.
                    query.RequestedDrillDowns.AddRange(currentDrillDowns);
                }
                else
                {
                    // With no stored first-level table yet, the results are joined and grouped
                    // down to the requested level.
                    var results = GetResults(keys);
                    query = JoinResultsQuery(results, currentDrillDowns, weights: false, group: true, skipAbsentValues);
                }
            }
            else
            {
                // All remaining cases use the general path: unfiltered subtotals, and filtered
                // subtotals with more than one drill-down or another totals mode.
                query = GetGeneralResultsQuery(keys, currentDrillDowns, skipAbsentValues);
            }

            // Ordering follows every branch, including those that already applied paging.
            if (!skipPaging)
                ApplyOrderBy(query);

            return query;
        }

        // This method expects presence of required metric query parts and creates metric results from them.
        // Keys must be capable to create query without metric results.
        private IReadOnlyDictionary<ColumnAggregation, MetricResult> GetResults(
            IReadOnlyDictionary<ColumnAggregation, MetricResultKey> keys)
        {
            if (keys == null) throw new ArgumentNullException(nameof(keys));

            // Empty input gives an empty map without any lookups.
            if (!keys.Any()) return new Dictionary<ColumnAggregation, MetricResult>(0);

            // The keys of keysMap are the MetricResultKeys, so each lookup below runs once per key
            // in it rather than once per aggregation.
            var keysMap = keys.Revert().ToDictionary(item => item.Key, item => item.Value as ICollection<ColumnAggregation> ?? item.Value.ToList());
            var additiveResults = keysMap.Keys.Select(item => new {item, result = FindAdditiveResult(item)})
                                         .Where(a => a.result != null)
                                         .Select(a => Pair.Create(a.item, a.result))
                                         .ToDictionary();
            // Additive results are used only if every key has one. A single miss switches every
            // key to GetResult, so the returned map never mixes the two kinds.
            var getResult = keysMap.All(item => additiveResults.ContainsKey(item.Key)) 
                                ? new Func<MetricResultKey, MetricResult?>(key => additiveResults[key])
                                : new Func<MetricResultKey, MetricResult?>(GetResult);

            var values = Pair.ChangeValueType(keys, getResult);
            return values.ToOrderedDictionary();
        }

        private MetricMultiQuery GetResultsQueryByFirstDrilldownResult(
            IReadOnlyDictionary<ColumnAggregation, MetricResultKey> keys, 
            IReadOnlyDictionary<ColumnAggregation, MetricResult?> results,
            IReadOnlyList<ColumnDrillDown> drilldowns,
            bool skipPaging = false, bool skipAbsentValues = false)
        {
            if (keys == null) throw new ArgumentNullException(nameof(keys));
            if (results == null) throw new ArgumentNullException(nameof(results));
            if (drilldowns == null) throw new ArgumentNullException(nameof(drilldowns));
            // At least one drill-down is required because the first one defines the stored table.
            if (!drilldowns.Any()) throw new ArgumentException("There are no drilldowns.", nameof(drilldowns));

            MetricMultiQuery query;

            var firstDrillDown = drilldowns[0];
            // The stored first-level table is built at most once per builder and reused by later
            // calls, including the reuse in ResultsQuery.
            if (FirstDrillDownResult == null)
            {
                // Weights are included, and the first level is grouped only when deeper levels
                // follow. Absent values are always skipped here, whatever the caller passed.
                var firstQuery = JoinResultsQuery(results, new[] {firstDrillDown}, weights: true, group: drilldowns.Count > 1, true);
                var firstTable = Parameters.GenerateTableName(FirstDrillDownTablePrefix);
                FirstDrillDownResult = new MetricMultiResult(firstTable, firstQuery);
            }

            var firstResult = FirstDrillDownResult;

            if (drilldowns.Count == 1)
            {
                // With a single level, the stored table itself is the answer. It is read ungrouped
                // and passed as the only source.
                query = GetResultsQueryFromResult(keys, firstResult, totals: null, skipAbsentValues, 
                                                  Sequence.Single(firstResult));
                query.RequestedDrillDowns.AddRange(drilldowns);
                if (!skipPaging)
                    query = ApplyPaging(query);
            }
            else
            {
                // For deeper levels the results are joined over all drill-downs, with the stored
                // table as an extra source.
                query = JoinResultsQuery(results, drilldowns, weights: false, group: false, skipAbsentValues, 
                                         Sequence.Single(firstResult));
                // The new query's first-level expression is matched to the stored table's key
                // column and inner-joined, so only rows whose first-level member exists in the
                // stored table remain. Paging is not applied on this path.
                var newDrillDown = query.Source.DrillDowns[firstDrillDown];
                var firstTableKey = firstResult.DrillDowns[firstDrillDown];
                var equals = MakeEquals(firstDrillDown.Key, newDrillDown.Expression, firstTableKey);
                query.Select.AppendJoin(firstResult.Table, SqlJoinType.Inner, equals);
            }

            return query;
        }

        private MetricMultiQuery GetGeneralResultsQuery(
            IReadOnlyDictionary<ColumnAggregation, MetricResultKey> keys,
            IReadOnlyList<ColumnDrillDown> drilldowns, bool skipAbsentValues = false)
        {
            if (keys == null) throw new ArgumentNullException(nameof(keys));
            if (drilldowns == null) throw new ArgumentNullException(nameof(drilldowns));

            // Each key is turned into the key actually looked up. That is its totals form for
            // these drill-downs when one exists, keeping the drill-down filter usage, otherwise
            // the same key narrowed to the drill-downs it shares with this request. An exact
            // result is looked up first, and an additive result is sought only for a totals key
            // with no exact result.
            var keyPairs = keys.Select(item => new {item, totals = item.Value.Totals(drilldowns)?.Change(drillDownFilterUsage: item.Value.DrillDownFilterUsage)})
                               .Select(a => new {a, key = a.totals ?? a.item.Value.Change(drilldowns: a.item.Value.DrillDowns.Intersect(drilldowns), drillDownFilterUsage: a.item.Value.DrillDownFilterUsage)})
                               .Select(a => new {a, result = FindResult(a.key)})
                               .Select(a => new {a, additiveResult = a.result == null && a.a.a.totals != null
                                                                         ? FindAdditiveResult(a.a.key)
                                                                         : null})
                               .Select(a => new
                                            {
                                                a.a.a.a.item.Key,
                                                Value = a.a.a.key,
                                                Result = a.a.result,
                                                AdditiveResult = a.additiveResult,
                                                AdditiveDrillDownKeys = a.additiveResult?.DrillDowns.Keys.Select(drillDown => drillDown.Key).ToList()
                                            })
                               .ToList();
            // If any additive key lacks an additive result, no additive result is used at all.
            var canUseAdditiveResults = !keyPairs.Any(item => item.AdditiveResult == null && item.Value.IsAdditive());
            // The common pattern is the longest drill-down key list among the additive results. On
            // equal length the later one wins: lengths 2, 3, 3 pick the third.
            var commonPattern = canUseAdditiveResults
                                    ? keyPairs.Where(item => item.AdditiveResult != null)
                                              .Aggregate(EmptyDrillDownKeys.AsReadOnlyCollection<DrillDownKey>(), 
                                                         (acc, item) => acc.Count > item.AdditiveDrillDownKeys!.Count ? acc: item.AdditiveDrillDownKeys)
                                    : EmptyDrillDownKeys;
            // An entry uses its additive result only when its key list matches that pattern.
            // Otherwise it takes the exact result, or computes one with GetResult.
            var queryParams = keyPairs
                              .Select(item => new {item, useAdditive = canUseAdditiveResults 
                                                                        && item.AdditiveResult != null
                                                                        && DrilldownKeysComparer.Equals(item.AdditiveDrillDownKeys, commonPattern)})
                              .Select(a => new {a, result = a.useAdditive ? a.item.AdditiveResult : (a.item.Result ?? GetResult(a.item.Value))})
                              .Select(a => new {Key = a.a.item.Key, Value = a.a.item.Value, Result = a.result!, IsAdditive = a.a.useAdditive})
                              .ToList();
            // For additive entries, the exact lookup is repeated after the GetResult calls above,
            // falling back to the additive result when it still finds nothing.
            var queryParams2 = queryParams
                               .Select(item => !item.IsAdditive 
                                                   ? item 
                                                   : new {item.Key, item.Value, Result = FindResult(item.Value) ?? item.Result, item.IsAdditive})
                               .ToList();
            // The repeated lookups are kept only if the entries still flagged additive all have
            // the same number of drill-downs. For example, counts 1 and 2 fall back to
            // queryParams, whose additive entries all share the common pattern.
            var queryParams3 = queryParams2.Where(item => item.IsAdditive)
                                           .Select(item => item.Result.DrillDowns.Count)
                                           .Distinct()
                                           .Count() <= 1 ? queryParams2 : queryParams;
            // The dictionary is keyed by aggregation in the order of the chosen list.
            var results = queryParams3.ToOrderedDictionary(item => item.Key, item => item.Result);

            // The chosen results are joined and grouped down to the requested drill-downs.
            return JoinResultsQuery(results, drilldowns, weights: false, group: true, skipAbsentValues);
        }
    }
}
