/*
 * Builds optimized metric queries that each cover a whole drill-down level. OptimizeSingleResult
 * splits the drill-downs into a main level, one level per subtotal depth and an optional
 * grand-total level. ProcessSingleQueryLevel turns each level into one MetricMultiQuery, trying
 * plain single-query parameters first and then derived parameters. With derived parameters, child
 * keys are queried and each item is mapped back through CreateDerivedSingleResult.
 * CreateOptimizedSingleQueryResult is the shared step that creates the query item, builds the
 * queries and attaches an external query source. JoinTranslationsAndUnion separately left-joins a
 * drill-down query onto a translations select, matching on the drill-downs both share.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using IxbeDor.Insight.Common;
using IxbeDor.Insight.DataDefs;
using IxbeDor.Insight.DataDefs.KPITypeData.Statements.Operands;
using IxbeDor.Insight.DBCore;
using IxbeDor.Insight.DBCore.SqlLayer;
namespace IxbeDor.Insight.DataProcessing
{
    internal sealed partial class MetricReadersQueryBuilder
    {
        /// <summary>
        /// The result's columns are the translation drill-downs plus those found only in leftJoin,
        /// all made nullable because a left join can leave them empty. crossJoin is not
        /// null-checked here and is passed straight to CreateDrillDownsTranslationsSelect.
        /// </summary>
        private DrillDownsQuery<SqlSelect> JoinTranslationsAndUnion(
            IReadOnlyDictionary<ColumnDrillDown, ITranslationQuery<ISqlQuery>> translations,
            IDrillDownsQuery<ISqlQuery> crossJoin,
            IDrillDownsQuery<ISqlQuery> leftJoin)
        {
            if (translations == null)
                throw new ArgumentNullException(nameof(translations));

            if (leftJoin == null)
                throw new ArgumentNullException(nameof(leftJoin));

            var translationsQuery = CreateDrillDownsTranslationsSelect(translations, crossJoin, out var useWindow);

            // With the window form, the expressions are used as they are, because the select reads
            // from Query.Source rather than wrapping the query. Otherwise they are aliased to
            // translationsQuery.Query so they refer to its output columns.
            var translationDrillDowns = useWindow
                ? translationsQuery.DrillDowns.ToDictionary()
                : TypedExpression.Alias(translationsQuery.DrillDowns, translationsQuery.Query).ToDictionary();

            var drilldownDictionary = TypedExpression.Alias(leftJoin.DrillDowns, leftJoin.Query).ToDrillDownDictionary(leftJoin.DrillDowns.Count);

            // These leftJoin drill-downs have no translation. They are appended to the output
            // instead of being joined on.
            var leftUniqueDrillDowns = drilldownDictionary.Where(item => !translationsQuery.DrillDowns.ContainsKey(item.Key.Key))
                .ToDrillDownDictionary(leftJoin.DrillDowns.Count);

            // An equality condition is produced only for leftJoin drill-downs that also have a
            // translation expression. All such conditions are ANDed into the single left join
            // below.
            var joinConditions = drilldownDictionary //
                .Select(drilldown => new
                {
                    drilldown,
                    left = translationDrillDowns.GetValueOrDefault(drilldown.Key)
                }).Where(a => a.left != null)
                .Select(a => GetEqualsCondition(a.drilldown.Key.Key, a.left.Expression, a.drilldown.Value.Expression));

            var leftJoin1 = SqlJoin.Left(leftJoin.Query, joinConditions.JoinMany(SqlExtensions.OpAnd).ToSqlMath());

            // For example, if the translations cover A and B and leftJoin has B and C, then C is
            // left-unique. The output holds A, B and C sorted by OrderByDrillDownSelector, with a
            // capacity of 2 + 1 = 3.
            var right = translationDrillDowns.Concat(leftUniqueDrillDowns) //
                .OrderBy(item => OrderByDrillDownSelector(item.Key)) //
                .Select(item => new
                {
                    item,
                    expression = item.Value.WithNullable(true)
                })
                .Select(a => Pair.Create(a.item.Key, a.expression))
                .ToDrillDownDictionary(translationsQuery.DrillDowns.Count + leftUniqueDrillDowns.Count);

            var source = useWindow ? translationsQuery.Query.Source : translationsQuery.Query;
            return new DrillDownsQuery<SqlSelect>(
                new SqlSelect(source, TypedExpression.Expressions<ISqlExpression>(right.Values), joins: new[] { leftJoin1 }),
                right);
        }

        /// <summary>
        /// Returns null unless every requested level yields a query: the main level, each subtotal
        /// level, and totals when they are enabled. The connection information from the main level
        /// goes into MetricQueries.
        /// </summary>
        private MetricQueries OptimizeSingleResult()
        {
            var (level, subTotals, totals) = GetSingleQueryLevels();
            var parametersBuilder = new SingleQueryParametersBuilder(Parameters, Project.DeployConnection.ConnectionInfo,
                IsShowAllDimensionValues, GetDerivedChildKeys, Log);

            // Only the main level is processed with topLevel set to true.
            var sub = ProcessSingleQueryLevel(level, parametersBuilder, true);
            // ToReadOnlyList forces the lazy subtotal levels here, so each one is built and
            // processed once.
            var sub1 = subTotals.Select(item => ProcessSingleQueryLevel(item, parametersBuilder).Item1).ToReadOnlyList();
            var tot = totals == null ? null : ProcessSingleQueryLevel(totals, parametersBuilder).Item1;

            if (sub.Item1 != null && sub1.All(item => item != null) && (totals == null || tot != null))
            {
                if (Parameters.IsLoggingEnabled)
                    Log.Print($"/* Created optimized {nameof(MetricQueries)} */");

                return new MetricQueries(sub.Item2)
                {
                    Query = sub.Item1,
                    SubTotals = sub1,
                    Totals = tot
                };
            }

            return null;
        }

        /// <summary>
        /// Returns (null, null) for an empty level, or when neither plain nor derived parameters
        /// can be built. In the derived case, the query runs over the child keys, and the callback
        /// rewrites each item using the level's original keys.
        /// </summary>
        private (MetricMultiQuery, ConnectionInformation) ProcessSingleQueryLevel(
            OrderedDictionary<ColumnAggregation, MetricResultKey> level,
            SingleQueryParametersBuilder builder, bool topLevel = false)
        {
            if (level == null)
                throw new ArgumentNullException(nameof(level));

            if (builder == null)
                throw new ArgumentNullException(nameof(builder));

            if (level.Count == 0) return (null, null);

            var singleParameters = builder.BuildParameters(level.Values, DrillDownFilterResult?.Key);

            if (singleParameters != null)
            {
                return (CreateOptimizedSingleQueryResult(singleParameters, level.Keys, level.Values, topLevel),
                    singleParameters.ConnectionInformation);
            }

            var derivedParameters = builder.BuildDerivedParameters(level.Values, DrillDownFilterResult?.Key);

            if (derivedParameters != null)
            {
                return (CreateOptimizedSingleQueryResult(derivedParameters.ChildParameters, level.Keys, derivedParameters.ChildKeys, 
                    topLevel, item => CreateDerivedSingleResult(level.Values, item, derivedParameters)), 
                    derivedParameters.ChildParameters.ConnectionInformation);
            }

            return (null, null);
        }

        /// <summary>
        /// For example, take three drill-downs with subtotals on. The main level has depth 1, the
        /// subtotal levels have depths 2 and 3 (Range(2, 2)), and totals have depth 0 if
        /// CalculateTotals is set, otherwise null. With subtotals off, the main level has depth 3
        /// and there are no subtotal levels. The subtotal sequence is lazy.
        /// </summary>
        private (OrderedDictionary<ColumnAggregation, MetricResultKey>, IEnumerable<OrderedDictionary<ColumnAggregation, MetricResultKey>>, OrderedDictionary<ColumnAggregation, MetricResultKey>) GetSingleQueryLevels()
        {
            OrderedDictionary<ColumnAggregation, MetricResultKey> GetLevel(int count)
            {
                var drill = Parameters.DrillDowns.Take(count).ToDrillDownCollection();
                return GetMetricMultiQueryKeys(drill, CalculateTotalsMode.None).ToOrderedDictionary();
            };

            var level = Parameters.CalculateSubTotals
                ? Parameters.DrillDowns.Take(1).Count()
                : Parameters.DrillDowns.Count;

            var rest = Parameters.CalculateSubTotals && Parameters.DrillDowns.Count > 1
                ? Enumerable.Range(2, Parameters.DrillDowns.Count - 1)
                : Enumerable.Empty<int>();

            return
            (
                GetLevel(level),
                rest.Select(GetLevel),
                Parameters.CalculateTotals ? GetLevel(0) : null
            );
        }

        /// <summary>
        /// Builds the result for one derived key, or returns null when no derived parameters exist
        /// for it. The metric kind and connection are taken from the child parameters, but isSummed
        /// is forced to true.
        /// </summary>
        private MetricResult BuildOptimizedDerived(MetricResultKey key)
        {
            if (key == null)
                throw new ArgumentNullException(nameof(key));

            var keys = new[] { key };
            var builder = new SingleQueryParametersBuilder(Parameters, Project.DeployConnection.ConnectionInfo,
                IsShowAllDimensionValues, GetDerivedChildKeys, Log);

            var derived = builder.BuildDerivedParameters(keys, DrillDownFilterResult?.Key);
            if (derived == null) return null;

            var oldSingle = derived.ChildParameters;
            var singleParameters = new SingleQueryParametersBuilder.SingleQueryParameters(
                oldSingle.MetricKind, oldSingle.ConnectionInformation, isSummed: true);

            // An unnamed series serves as the only column, and its result is then looked up in
            // topQuery.Results.
            var serie = new ColumnAggregation(name: null);

            var topQuery = CreateOptimizedSingleQueryResult(singleParameters, new[] { serie }, derived.ChildKeys, false,
                item => CreateDerivedSingleResult(keys, item, derived));

            var metricQuery = new MetricQuery(topQuery.Select, topQuery.Results[serie], topQuery.DrillDowns,
                topQuery.Queries, topQuery.External);
   
            return CreateMetricResult(key, metricQuery);
        }

        /// <summary>
        /// keys must not be empty, because keys.First() is used for the queries. The optional
        /// callback runs before BuildOptimizedQueries, so the built queries reflect the changed
        /// item. The external source receives the same inputs.
        /// </summary>
        private MetricMultiQuery CreateOptimizedSingleQueryResult(SingleQueryParametersBuilder.SingleQueryParameters singleParameters,
            IReadOnlyList<ColumnAggregation> series, IReadOnlyList<MetricResultKey> keys, bool topLevel, Func<SingleQueryItem, SingleQueryItem> changeSingleQueryItem = null)
        {
            if (singleParameters == null)
                throw new ArgumentNullException(nameof(singleParameters));

            if (series == null)
                throw new ArgumentNullException(nameof(series));

            if (keys == null)
                throw new ArgumentNullException(nameof(keys));

            var queryItem = CreateSingleQuery(singleParameters.MetricKind, keys, series);

            if (changeSingleQueryItem != null)
                queryItem = changeSingleQueryItem(queryItem);

            var queries = BuildOptimizedQueries(keys.First(), series, queryItem, singleParameters, topLevel);
            queries.External = new SingleQueryExternalQuerySource(this, series, keys, Parameters, singleParameters, topLevel);
            return queries;
        }
    }
}
