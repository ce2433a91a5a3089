/*
 * Builds the SQL selects that read computed metric results, as MetricMultiQuery objects.
 * GetResultsQueryFromResult reads one existing result table and cross-joins extra result tables
 * for series it lacks. JoinResultsQuery joins several result tables on their drill-downs. Both
 * paths fill two QueryColumns sets: the raw per-series expressions, and the expressions actually
 * selected, which may be regrouped and gap-filled. They also record each series' interval and
 * type. When grouping, drill-down and translation columns go into GROUP BY so that regrouped
 * series stay consistent with them.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using IxbeDor.Insight.Common;
using IxbeDor.Insight.Common.TypeUtils;
using IxbeDor.Insight.DBCore.SqlLayer;
using IxbeDor.Insight.DataDefs;

namespace IxbeDor.Insight.DataProcessing
{
    internal sealed partial class MetricReadersQueryBuilder
    {
        /// <summary>
        /// The totals argument selects one of three modes: null selects rows without grouping,
        /// false groups by drill-downs and translations, and true yields grand totals with no
        /// drill-down columns.
        /// </summary>
        private MetricMultiQuery GetResultsQueryFromResult(
            IReadOnlyDictionary<ColumnAggregation, MetricResultKey> keys,
            MetricMultiResult result,
            bool? totals = null,
            bool skipAbsentValues = false,
            IEnumerable<IQueryResult<ISqlQuery>> queries = null)
        {
            if (keys == null) throw new ArgumentNullException(nameof(keys));
            if (result == null) throw new ArgumentNullException(nameof(result));

            var results = new QueryColumns();
            var totalresults = new QueryColumns();
            var sql = new SqlSelect(result.Table);

            var categoryIntervals = new Dictionary<ColumnAggregation, DateTimeInterval>(keys.Count);
            var categoryTypes = new Dictionary<ColumnAggregation, MetadataType>(keys.Count);

            var group = totals != null;
            var grand = totals ?? false;

            // In grand-total mode a series already present in result is kept only if its key is
            // additive; series missing from result are always kept. For example, totals=true with
            // a non-additive key in result.Results drops that series.
            var additives = keys.Where(item => !grand || !result.Results.ContainsKey(item.Key) || item.Value.IsAdditive());
                
            var additionals = new Dictionary<MetricResultKey, MetricResult>(keys.Count);
            foreach (var item in additives)
            {
                var additional = item.Value;

                ITypedExpression<ISqlExpression> source;
                ITypedExpression<ISqlExpression> weight;
                bool additive;
                if (result.Results.ContainsKey(item.Key))
                {
                    source = result.Result(item.Key);
                    weight = result.WeightOrDefault(item.Key);
                    additive = group;
                }
                else
                {
                    // Caching by MetricResultKey means each distinct key's table is built and
                    // cross-joined once, even when several series read it.
                    if (!additionals.TryGetValue(additional, out var config))
                    {
                        config = GetResult(additional);
                        additionals.Add(additional, config);

                        var join = SqlJoin.Cross(config.Table);
                        sql.JoinedTables.Add(join);
                    }
                    // The cross-joined value is wrapped in Min so it can sit beside grouped
                    // columns, and additive=false keeps it from being regrouped again.
                    source = config.Result.Transform(expr => expr.Min(), null);
                    weight = config.Weight.TransformOrNull(expr => expr.Min());
                    additive = false;
                }
                results.Results.Add(item.Key, source);

                // Regrouping happens only for series read from result when totals was given; the
                // key's GroupResult then aggregates the column using its weight.
                var groupedResult = additive ? additional.GroupResult(source, weight) : null;

                var totalSource = additive ? groupedResult.Result : source;

                // Unless skipAbsentValues is set, the selected expression gets the series'
                // absent-value fill; the raw entry in results stays unfilled.
                var totalResult = skipAbsentValues ? totalSource : ApplyAbsentValuesFillType(item.Key, totalSource);

                totalresults.Results.Add(item.Key, totalResult);

                sql.Columns.Add(totalResult.Expression);

                categoryIntervals.Add(item.Key, item.Value.Interval);
                categoryTypes.Add(item.Key, source.Type);
            }

            // Grand totals collapse all drill-downs, so drill-down and translation columns are
            // added only outside that mode.
            if (!grand)
            {
                foreach (var item in result.DrillDowns.Keys)
                {
                    var column = result.DrillDown(item);
                    results.DrillDowns.Add(item, column);
                    totalresults.DrillDowns.Add(item, column);

                    sql.Columns.Add(column.Expression);

                    if (group)
                        sql.GroupBy.Add(column.Expression);
                }

                foreach (var item in result.Results.Keys.Where(item => item.IsTranslationTable()))
                {
                    var source = result.Result(item);
                    results.Results.Add(item, source);

                    // Translation-table series are not GROUP BY keys, so when grouping they are
                    // selected through Min; otherwise they are passed through as simple
                    // expressions.
                    var totalResult = !group ? source.AsSimple() : TypedExpression.Typed<ISqlExpression>(source.Expression.Min(), source.Type);
                    totalresults.Results.Add(item, totalResult);

                    sql.Columns.Add(totalResult.Expression);
                }

                foreach (var item in result.Translations.Keys)
                {
                    var source = result.Translation(item);
                    results.Translations.Add(item, source);
                    totalresults.Translations.Add(item, source);

                    sql.Columns.Add(source.Expression);

                    if (group)
                        sql.GroupBy.Add(source.Expression);
                }
            }
            else if (!sql.Columns.Any())
            {
                // If grand-total filtering dropped every series, the select would have no columns.
                // A NULL placeholder keeps it well-formed, and the Zero-not-equal-Zero condition
                // makes it return no rows.
                sql.Columns.Add(SqlShadowCopy.ShadowCopy(SqlExtensions.Null));

                sql.Where.AndAdd(SqlExtensions.Zero, SqlExtensions.OpNotEqual, SqlExtensions.Zero);
            }

            return new MetricMultiQuery(sql, results, totalresults,
                categoryIntervals, categoryTypes, null, null, null, queries);
        }

        /// <summary>
        /// The weights flag also selects each series' total weight. The group flag may be cleared
        /// below. The queries argument is carried into the result together with the join's own
        /// queries.
        /// </summary>
        private MetricMultiQuery JoinResultsQuery(
            IReadOnlyDictionary<ColumnAggregation, MetricResult> source,
            IEnumerable<ColumnDrillDown> drilldowns,
            bool weights = false,
            bool group = false,
            bool skipAbsentValues = false, 
            IEnumerable<IQueryResult<ISqlQuery>> queries = null)
        {
            if (source == null) throw new ArgumentNullException(nameof(source));

            var usedDrillDowns = DrillDownCollections.ToDrillDownCollection(drilldowns).AsReadOnly();
            var setDrillDowns = usedDrillDowns.ToHashSet();
            // Converting to a set and comparing counts detects repeats; for example, [Region,
            // Region] gives a set of 1 against a count of 2 and throws.
            if (setDrillDowns.Count != usedDrillDowns.Count)
                throw new ArgumentException(@"Duplicated drilldowns specified.", nameof(drilldowns));

            var full = usedDrillDowns.Count == Parameters.DrillDowns.Count;
            // Grouping survives only if some result carries drill-downs beyond the requested ones.
            // For example, requested {Region} against a result keyed by {Region, Product} keeps
            // group true. If every result has at most as many drill-downs as requested, group is
            // cleared.
            group &= !source.Values.All(item => item.DrillDowns.Count <= setDrillDowns.Count || setDrillDowns.SetEquals(item.DrillDowns.Keys));
            var shared = Parameters.ShowAllDimensionValues != ShowAllDimensionValues.No
                         && usedDrillDowns.Any(IsShowAllDimensionValues);

            var allCategories = source.Values.Distinct().ToList().AsReadOnly();

            IEnumerable<ColumnDrillDown> allDrillDowns;
            // When only some parameter drill-downs are requested, the join spans the union of
            // every result's drill-downs plus the requested ones, ordered by
            // OrderByDrillDownSelector. With all of them requested, the requested list is used as
            // is.
            if (!full)
            {
                allDrillDowns = allCategories.SelectMany(item => item.DrillDowns.Keys).Concat(usedDrillDowns)
                    .Distinct().OrderBy(OrderByDrillDownSelector).AsEnumerable();
            }
            else
            {
                allDrillDowns = usedDrillDowns;
            }

            var drillDownsTable = JoinResults(allCategories, allDrillDowns, shared);
            var sql = drillDownsTable.Select;

            var results = new QueryColumns();
            var totalresults = new QueryColumns();

            var categoryIntervals = new Dictionary<ColumnAggregation, DateTimeInterval>(source.Count);
            var categoryTypes = new Dictionary<ColumnAggregation, MetadataType>(source.Count);
            var drillDownResults = GetJoinedDrillDownExpressions(allCategories, usedDrillDowns, drillDownsTable);
            // A translation-table series takes its named field from the drill-down's joined query,
            // or that query's translation column when no field name is set. It gets null when the
            // drill-down has no joined expression.
            var translations = GetTranslationTableSeries(usedDrillDowns, (series, drilldown) =>
            {
                if (drillDownResults.TryGetValue(drilldown, out var expression))
                {
                    var original = expression.Query;
                    var fieldName = series.Translation.FieldName;

                    return TypedExpression.ShadowCopy(!string.IsNullOrEmpty(fieldName) ? original.Fields[fieldName] : original.Translation);
                }

                return null;
            }).ToDictionary();

            // No mandatory filter is built when show-all dimension values is in effect, or when
            // there are no drill-downs and at most one series. Otherwise the predicate decides
            // which series and translation keys must have a value, and required collects their
            // columns.
            var mandatory = shared || (!usedDrillDowns.Any() && source.Count <= 1) ? null : CalculateIsMandatory(source.Keys.Concat(translations.Keys), usedDrillDowns);
            var required = mandatory != null ? new List<ISqlOperand>(source.Count) : null;

            // Outer joins can leave result columns empty, so MergeOriginalResults marks them
            // nullable.
            var outer = sql.HasOuterJoins();

            foreach (var item in MergeOriginalResults(source, group, outer))
            {
                var series = item.Item1;
                var column = item.Item2;
                var weight = item.Item3;
                var total = item.Item4;
                var weights1 = item.Item5;
                var category = item.Item6;

                results.Results.Add(series, column);

                var result = skipAbsentValues ? total : ApplyAbsentValuesFillType(series, total);
                totalresults.Results.Add(series, result);

                sql.Columns.Add(result.Expression);
                categoryIntervals.Add(series, category.Interval());
                categoryTypes.Add(series, total.Type);
                // The raw column, not the filled total, is what the mandatory filter tests.
                if (mandatory != null && mandatory(series))
                    required.Add(column.Expression);
                if (weight != null)
                {
                    results.Weights.Add(series, weight);
                    totalresults.Weights.Add(series, weights1);
                    // While grouping, a HAVING condition is added on the summed weight of each
                    // weighted series.
                    if (group)
                        sql.AddHavingWeightSum(weight.Expression);
                    if (weights)
                        sql.Columns.Add(weights1.Expression);
                }
            }

            // Each used drill-down contributes its id column and, when present, its name column,
            // plus any join needed to reach them; with grouping both columns join GROUP BY.
            foreach (var drillDown in drillDownResults)
            {
                results.DrillDowns.Add(drillDown.Key, drillDown.Value.Id);
                totalresults.DrillDowns.Add(drillDown.Key, drillDown.Value.Id);

                sql.Columns.Add(drillDown.Value.Id.Expression);
                if (group)
                    sql.GroupBy.Add(drillDown.Value.Id.Expression);

                if (drillDown.Value.Name != null)
                {
                    results.Translations.Add(drillDown.Key, drillDown.Value.Name);
                    totalresults.Translations.Add(drillDown.Key, drillDown.Value.Name);

                    sql.Columns.Add(drillDown.Value.Name.Expression);
                    if (group)
                        sql.GroupBy.Add(drillDown.Value.Name.Expression);
                }

                if (drillDown.Value.Join != null)
                    sql.AppendJoin(drillDown.Value.Join);
            }

            // Translation series are added only when at least one drill-down is used, grouped like
            // the drill-down columns.
            if (usedDrillDowns.Any())
            {
                foreach (var translation in translations)
                {
                    results.Results.Add(translation);
                    totalresults.Results.Add(translation);

                    sql.Columns.Add(translation.Value.Expression);
                    if (group)
                        sql.GroupBy.Add(translation.Value.Expression);
                }
            }

            var allqueries = Sequence.Concat(queries, drillDownsTable.Queries);
            var query = new MetricMultiQuery(sql, results,
                totalresults, categoryIntervals, categoryTypes, usedDrillDowns, null, null, allqueries);

            // The mandatory filter combines the series columns gathered in the loop with the
            // translation-table results found on the built query, and ANDs them into its WHERE.
            if (mandatory != null)
            {
                var columns = query.Source.Results.Where(item => item.Key.IsTranslationTable() && mandatory(item.Key))
                    .Select(item => item.Value.Expression);
                required.AddRange(columns);
                var filter = BuildMandatoryFilter(required);
                query.Select.Where.AndAdd(filter);
            }

            // ApplyFilters runs only when exactly one drill-down is used.
            if (usedDrillDowns.Count == 1)
            {
                ApplyFilters(query, skipAbsentValues);
            }

            return query;
        }

        /// <summary>
        /// For each series: its result column and weight as read from the joined result tables,
        /// the column and weight to select (regrouped by the metric's aggregation when grouping)
        /// and the result it comes from. Under outer joins the columns are nullable. Series that
        /// read the same result share one regrouped expression.
        /// </summary>
        private IEnumerable<Tuple<ColumnAggregation, ITypedExpression<ISqlExpression>, ITypedExpression<ISqlExpression>, ITypedExpression<ISqlExpression>, ITypedExpression<ISqlExpression>, MetricResult>> MergeOriginalResults(
            IReadOnlyDictionary<ColumnAggregation, MetricResult> source, bool group, bool outer)
        {
            // The method is an iterator, so this check runs only when enumeration starts, not at
            // the call.
            if (source == null) throw new ArgumentNullException(nameof(source));

            var grouped = new Dictionary<MetricResult, GroupingResult>();
            foreach (var item in source)
            {
                var category = item.Value;
                ITypedExpression<ISqlExpression> column = category.Result;
                ITypedExpression<ISqlExpression> weight = category.Weight;
                // When the select has outer joins, both the column and the weight are made
                // nullable before any regrouping, so the totals inherit that.
                if (outer)
                {
                    column = column.WithNullable(true);
                    weight = weight?.WithNullable(true);
                }

                var total = column;
                var totalWeight = weight;
                // Without grouping, the total column and total weight are the raw column and
                // weight themselves.
                if (group)
                {
                    if (!grouped.TryGetValue(category, out var groupingResult))
                    {
                        groupingResult = category.Key.GroupResult(column, weight);
                        grouped.Add(category, groupingResult);
                    }

                    total = groupingResult.Result;
                    totalWeight = groupingResult.Weight;
                }

                yield return Tuple.Create(item.Key, column, weight, total, totalWeight, category);
            }
        }
    }
}
