/*
 * Builds and adjusts the SQL for metric readers: it joins translation tables into an optimized
 * multi-metric query, copies result tables, adds filters, and limits a result to its top rows.
 * Filters come in two stages. ApplyFilters(key, query) narrows a single metric query by time,
 * summary type, common, key and user filters. ApplyFinalFilters then filters the combined query on
 * drill-down values and result values. The top-result path builds a key from the drill-down
 * filter, gets its result, and adds a row limit and ordering. IsDrillDownFilterApplicable decides
 * which keys that drill-down filter may narrow.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using IxbeDor.Insight.Common;
using IxbeDor.Insight.DBCore;
using IxbeDor.Insight.DBCore.SqlLayer;

namespace IxbeDor.Insight.DataProcessing
{
    internal sealed partial class MetricReadersQueryBuilder
    {
        /// <summary>
        /// Joins translation tables for translation-table results and translatable drill-downs
        /// through one shared scope. It returns the changed query only when the scope reports that
        /// a translation was applied. When any drill-down shows all dimension values, the query is
        /// wrapped first, and wrapped reports that case.
        /// </summary>
        private MetricMultiQuery ApplyTranslationTablesInOptimizedQuery(MetricMultiQuery query, bool hasGroupBy, out bool wrapped)
        {
            if (query == null)
            {
                throw new ArgumentNullException(nameof(query));
            }

            var nulls = query.DrillDowns.Keys.Any(IsShowAllDimensionValues);
            var scope = new TranslationJoinScope { builder = this, nulls = nulls, hasGroupBy = hasGroupBy };
            scope.resultQuery = nulls ? query.Wrap() : query; //We need the condition to differ nulls from real NULL values

            var joinComparer =
                Comparers.Create<ReaderColumn, Tuple<DrillDownKey, ObjectId?>>(scope.GetColumnKey);
            // Columns with the same drill-down key and object id reuse one memoized join, so each
            // translation table is joined at most once per key.
            scope.join = Lambda.Memoize<ReaderColumn, Tuple<ITranslationQuery<ISqlQuery>, ITypedExpression<ISqlExpression>>>(scope.GetJoinedQuery, joinComparer);

            // Columns with the same drill-down key and translation options share one memoized
            // translated value.
            var addComparer =
                Comparers.Create<ReaderColumn, Tuple<DrillDownKey, TranslationOptions>>(scope.GetColumnTranslationKey);
            scope.add = Lambda.Memoize<ReaderColumn, ITypedExpression<ISqlExpression>>(scope.AddColumn, addComparer);

            //Handles selection of multiple result translation tables
            foreach (var column in Parameters.Results.Where(QueryExtensions.IsTranslationTable))
            {
                scope.AddAggregation(column);
            }

            var translatable = scope.resultQuery.Source.DrillDowns.Keys.Where(item => item.HasTranslation());
            if (nulls)
            {
                // Materializing takes a snapshot of the wrapped query's drill-down keys before
                // AddDrillDown runs, so the loop walks a fixed list.
                translatable = translatable.ToList();
            }

            foreach (var column in translatable)
            {
                scope.AddDrillDown(column);
            }

            // Wrapped is true only if the query was wrapped and a translation was applied. If
            // nothing was applied, the wrap is discarded and the original query is returned.
            wrapped = (nulls & scope.applied);
            return scope.applied ? scope.resultQuery : query;
        }

        private SqlTable GetTableCopy(MetricResult source, ICollection<IQueryResult<ISqlQuery>> queries)
        {
            return this.GetTableCopy(this.Parameters.ConnectionInformation.DatabaseType, source, queries);
        }

        /// <summary>
        /// Temporary tables on SQL Server are copied through a new metric result. That result is
        /// added to queries so it runs with them. Otherwise only the table object is copied.
        /// </summary>
        private SqlTable GetTableCopy(EDatabaseType databaseType, MetricResult source, ICollection<IQueryResult<ISqlQuery>> queries)
        {
            if (source == null)
            {
                throw new ArgumentNullException(nameof(source));
            }

            if (queries == null)
            {
                throw new ArgumentNullException(nameof(queries));
            }

            if (source.Table.IsTemporary && databaseType == EDatabaseType.MS_SQL_Server)
            {
                var result = this.CreateCopy(source);
                queries.Add(result);
                return result.Table;
            }

            return source.Table.CreateCopy();
        }

        private MetricResult CreateCopy(MetricResult source)
        {
            if (source == null)
            {
                throw new ArgumentNullException(nameof(source));
            }

            var query = MetricQuery.From(source);
            return this.CreateMetricResult(source.Key, query);
        }

        /// <summary>
        /// Adds time, summary-type and dimension filters to a single metric query. Filters are
        /// restricted to dimensions the query or key actually has, so no filter refers to a missing
        /// column.
        /// </summary>
        private void ApplyFilters(MetricResultKey key, MetricQuery query)
        {
            if (key == null)
            {
                throw new ArgumentNullException(nameof(key));
            }

            if (query == null)
            {
                throw new ArgumentNullException(nameof(query));
            }

            // Interval and summary filters need both a time expression in the query and a time
            // dimension on the metric.
            if (query.Time != null && !string.IsNullOrEmpty(key.Metric.TimeDimensionId))
            {
                var timeArguments = key.Interval.CreateFilter(query.Time.Expression);
                query.Select.AddFilter(timeArguments);

                var summaryArguments = key.GetSummaryTypeFilter(query.Time.Expression);
                query.Select.AddFilter(summaryArguments);
            }

            //Skip intervalStartTime for time less expressions
            var commonFilters = Parameters.CommonFilters.Select(filter => new { filter, time = filter.Key == "__IntervalStartTime" })
                .Where(a => a.time && query.Time != null || key.Dimensions.Contains(a.filter.Key))
                .Select(a => new { a, dimension = a.time ? string.Empty : a.filter.Key })
                .Select(a => Pair.Create(a.dimension, a.a.filter.Value.AsEnumerable()));

            //Skip filters we use to select slices to drilldown to
            var queryFilters = key.Filters.Where(item => item.Key.IsDimension && query.Dimensions.ContainsKey(item.Key.DimensionId))
                .Select(item => Pair.Create(item.Key.DimensionId, item.Value.AsEnumerable()));
            // Each user filter value is wrapped as a one-item sequence to match the shape of the
            // other filter sources.
            var userFilters = key.GetUserFilters(this.Parameters).Where(filter => query.Dimensions.ContainsKey(filter.Key))
                .Select(filter => Pair.Create(filter.Key, Sequence.Single(filter.Value).AsEnumerable()));

            // All three sources are turned into SQL operands together against the query's
            // dimensions and time expression.
            var operands = FilterValueExtensions.BuildOperands(query.Dimensions, query.Time, this.Parameters.ConnectionInformation.DatabaseType, commonFilters, queryFilters, userFilters).ToArray();
            query.Select.AddFilter(operands);
        }

        private void ApplyFilters(MetricMultiQuery query, bool skipAbsentValues = false)
        {
            ApplyFinalFilters(query, this.Parameters, skipAbsentValues);
        }

        private static void ApplyFinalFilters(MetricMultiQuery query, ReaderParameters parameters, bool skipAbsentValues = false)
        {
            ApplyFinalDrillDownFilters(query, parameters);
            ApplyFinalResultFilters(query, parameters, skipAbsentValues);
        }

        /// <summary>
        /// A final filter is used only if its key names a drill-down column. The first column with
        /// that name is taken, and its translated expression is preferred over the raw drill-down
        /// expression. Filters whose column has neither expression are dropped.
        /// </summary>
        private static void ApplyFinalDrillDownFilters(MetricMultiQuery query, ReaderParameters parameters)
        {
            if (query == null)
            {
                throw new ArgumentNullException(nameof(query));
            }

            if (parameters == null)
            {
                throw new ArgumentNullException(nameof(parameters));
            }

            //We need FinalFilters to be filled with DrillDown's so that result metrics calculate properly on right level
            var operands = parameters.FinalFilters
                .Select(filters => new { filters, column = parameters.DrillDowns.FirstOrDefault(item => item.Name == filters.Key) })
                .Where(a => a.column != null)
                .Select(a => new { a, expr = query.Translations.GetValueOrDefault(a.column) ?? query.DrillDowns.GetValueOrDefault(a.column) })
                .Where(a => a.expr != null)
                .SelectMany(a => a.a.filters.Value, (a, item) => item.ToSqlOperands(a.expr, parameters.ConnectionInformation.DatabaseType))
                .JoinMany(SqlExtensions.OpAnd)
                .ToArray();


            query.Select.AddFilter(operands);
        }

        private static void ApplyFinalResultFilters(MetricMultiQuery query, ReaderParameters parameters, bool skipAbsentValues = false)
        {
            if (query == null)
            {
                throw new ArgumentNullException(nameof(query));
            }

            ApplyFinalResultFilters(query.Select, query.Results, parameters, skipAbsentValues);
        }

        /// <summary>
        /// Only results that carry a ResultFilter contribute. With skipAbsentValues, the filter
        /// compares against the expression after ApplyAbsentValuesFillType instead of the raw
        /// result.
        /// </summary>
        private static void ApplyFinalResultFilters(SqlSelect select, IDictionary<ColumnAggregation, ITypedExpression<ISqlExpression>> results, ReaderParameters parameters, bool skipAbsentValues = false)
        {
            if (select == null)
            {
                throw new ArgumentNullException(nameof(select));
            }

            if (results == null)
            {
                throw new ArgumentNullException(nameof(results));
            }

            var operands = results.Where(result => result.Key.ResultFilter != null)
                .Select(result => new { result, expression = skipAbsentValues ? ApplyAbsentValuesFillType(result.Key, result.Value) : result.Value })
                .Select(a => a.result.Key.ResultFilter.ToSqlOperands(a.expression, parameters.ConnectionInformation.DatabaseType))
                .JoinMany(SqlExtensions.OpAnd)
                .ToArray();

            // The second argument is true only when the select has GROUP BY items.
            select.AddFilter(operands, select.GroupBy.Any());
        }

        /// <summary>
        /// Returns null when no drill-down filter is set, because no top key can be built then.
        /// </summary>
        private MetricResult BuildTopResult()
        {
            var key = this.BuildTopResultKey();
            if (key == null)
            {
                return null;
            }

            return this.BuildTopResult(key);
        }

        private MetricResultKey BuildTopResultKey()
        {
            var filter = this.Parameters.DrillDownFilter;
            if (filter == null)
            {
                return null;
            }

            // The key orders by the filter's OrderBy, covers only the filter's drill-down, and
            // uses Include usage.
            return this.CreateKey(filter.OrderBy, new ColumnScopeDrillDown[] { filter.DrillDown }, DrillDownFilterUsage.Include, true);
        }

        private MetricResult BuildTopResult(MetricResultKey key)
        {
            if (key == null)
            {
                throw new ArgumentNullException(nameof(key));
            }

            var filter = this.Parameters.DrillDownFilter;
            if (filter == null)
            {
                return null;
            }

            // The row limit and ordering are added only when the result has a select to change.
            var result = this.GetResult(key);
            if (result.Query.Select != null)
            {
                ApplyTop(result.Query, filter);
            }

            return result;
        }

        private static void ApplyTop(MetricQuery query, DrillDownFilter filter)
        {
            if (query == null)
            {
                throw new ArgumentNullException(nameof(query));
            }

            if (query.Select == null)
            {
                throw new ArgumentException("query.Select == null", nameof(query));
            }

            if (filter == null)
            {
                throw new ArgumentNullException(nameof(filter));
            }

            Action<SqlSelect, ISqlExpression> apply = (select, result) =>
            {
                // A count of -1 means no limit yet, so the filter count is taken. Otherwise the
                // smaller count wins. For example, an existing 50 with a filter count of 10 gives
                // 10, and -1 gives 10.
                var count = select.TopRecordsCount;
                select.TopRecordsCount = count == -1 ? filter.Count : Math.Min(count, filter.Count);

                var direction = filter.FilterType.ToOrderBy();
                // The ordering on the result expression is appended after any existing order
                // items, with its direction taken from the filter type.
                var item = new SqlOrderBy(result, direction);
                select.OrderItems.Add(item);
            };

            if (query.Select != null)
            {
                apply(query.Select, query.Result.Expression);
            }
        }

        /// <summary>
        /// All four conditions must hold. In particular, the key's dimensions must include the
        /// drill-down filter's column name.
        /// </summary>
        private bool IsDrillDownFilterApplicable(MetricResultKey key)
        {
            if (key == null)
            {
                throw new ArgumentNullException(nameof(key));
            }

            //Do not apply temporary Exception Based table filters to derived metrics, or we'll lose values for DrillDown keys we filtered out.
            return this.Parameters.DrillDownFilter != null
                   && key.Kind != MetricKind.Derived
                   && key.ApplyDrillDownFilter
                   && key.Dimensions.Contains(this.Parameters.DrillDownFilter.DrillDown.Name);
        }
    }
}
