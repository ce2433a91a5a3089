/*
 * Builds the ORDER BY list and the WHERE and HAVING filters of an aggregate record query from the
 * shared Parameters, Record and TimeColumnName. Sorting and series filters are resolved against
 * the query's level and its SeriesColumns map. Common filters (time, user, common, process, final
 * and metric) go either to each part of an on-demand result or to the main select.
 * ShouldApplyExternalFilters decides, from the query type, database type and aggregations, whether
 * filtering is left to a separate step.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using IxbeDor.Insight.Common;
using IxbeDor.Insight.Common.TypeUtils;
using IxbeDor.Insight.DataDefs.Components;
using IxbeDor.Insight.DataDefs.DocumentModels;
using IxbeDor.Insight.DBCore;
using IxbeDor.Insight.DBCore.SqlLayer;

namespace IxbeDor.Insight.DataProcessing
{
    internal sealed partial class RecordQueryBuilder
    {
        /// <summary>
        /// Follows the order of Parameters.Sorting and skips any key with no series in the level,
        /// or whose series cannot sort on the result connection. ByTranslation picks between
        /// sorting by dimension name and by dimension id.
        /// </summary>
        private IList<SqlOrderBy> GetOrderBy(AggregateQuery query)
        {
            if (query == null)
            {
                throw new ArgumentNullException(nameof(query));
            }

            // Add returns false for a pair the comparer already holds, so the Where below drops
            // repeated sorts and the first one wins. ToList runs the chain once, so each entry is
            // tested only once.
            var added = new HashSet<Tuple<ITypedExpression<ISqlExpression>, SortOptions>>(SortExpressionsComparer);
            return Parameters.Sorting
                .Select(item => new { item, series = query.Level.GetSeriesOrNull(item.Key) })
                .Where(a => a.series != null && a.series.CanSort(query.Context.ResultConnection, query.Level.ToRecords))
                .Select(a => new { a, column = query.SeriesColumns[a.series.Key] })
                .Select(a => new
                {
                    a,
                    expr = a.column.SortColumn(a.a.item.Value.ByTranslation ? ESortType.ByDimensionName : ESortType.ByDimensionId)
                })
                .Where(a => added.Add(Tuple.Create(a.expr, a.a.a.item.Value)))
                .Select(
                    a => new SqlOrderBy(a.expr.Expression, a.a.a.item.Value.Direction(), a.expr.Type.Kind.ToDbType()))
                .ToList();
        }

        private void ApplySeriesFilters(AggregateQuery query, FilterValuesAggregator filterValuesAggregator)
        {
            if (query == null)
            {
                throw new ArgumentNullException(nameof(query));
            }

            if (filterValuesAggregator == null)
            {
                throw new ArgumentNullException(nameof(filterValuesAggregator));
            }

            // On-demand paging filters against the on-demand database, so its dialect decides how
            // filter values are rendered.
            var dataBaseType = query.IsOnDemandPagging()
                ? query.Context.OnDemandConnection.DatabaseType
                : query.Context.ResultConnection.DatabaseType;

            // A query counts as grouped when the level is not at record granularity or the select
            // already has GROUP BY columns.
            var groupQuery = !query.Level.ToRecords || query.Select.GroupBy.Any();

            var filters = query.Level
                .Where(item => item.HasFilter)
                .Select(item => new { item, column = query.SeriesColumns[item.Key] })
                .ToList();

            // Filters on aggregated series of a grouped query go to HAVING and are added first;
            // the others restrict rows in WHERE.
            foreach (var a in filters.OrderBy(a => !(groupQuery && a.item.HasAggregation)))
            {
                // The last argument is false only for an aggregated series in a grouped query,
                // which is the same value the ordering above sorts on.
                filterValuesAggregator.Add(query.Select, a.item.ColumnName, a.item.ResultFilter, a.column.Result, dataBaseType, !(groupQuery && a.item.HasAggregation));
            }

            // For Redshift grouped levels the result column is referenced through its alias in
            // this select.
            var asAlias = !query.Level.ToRecords && dataBaseType == EDatabaseType.Redshift;
            // MySQL's HAVING reads a column only through the select's alias (not inside a grouped
            // expression such as a translation's IFNULL(name, value)), so it names the bare alias.
            var asMySqlAlias = !query.Level.ToRecords && dataBaseType == EDatabaseType.MySql5;

            var hasTimeCondition = !Parameters.TimeInterval.IsInfinity();

            // Each remaining mandatory dimension yields "column IS NOT NULL", and these are joined
            // with Or, so a row survives if any of them has a value. For example, dimensions A and
            // B give A IS NOT NULL OR B IS NOT NULL. In an ungrouped query with a finite time
            // interval, the time dimension is left out.
            var dimensionFilters = query.Level
                .Where(item => item.IsMandatory && item.HasDimension)
                .Where(item => groupQuery || !hasTimeCondition || item.DimensionId?.Equals(TimeColumnName, StringComparison.OrdinalIgnoreCase) != true)
                .Select(item => new { item, column = query.SeriesColumns[item.Key] })
                .Select(a => new
                {
                    a,
                    item = (asAlias ? a.column.Result.Alias(query.Select) : asMySqlAlias ? a.column.Result.Alias() : a.column.Result).Expression
                })
                .Select(a => new ISqlOperand[] { a.item, SqlExtensions.OpIsNotNull })
                .JoinMany<ISqlOperand>(SqlOperator.Or)
                .ToArray();

            // With no mandatory dimensions, no empty expression is added.
            if (dimensionFilters.Length > 0)
            {
                query.Select.AddFilter(
                    new SqlMathExpression(dimensionFilters),
                    group: !query.Level.ToRecords);
            }
        }

        /// <summary>
        /// Time, user and common filters go to every part of the on-demand result when the record
        /// is on demand and toMainSelect is false. Otherwise they go to the main select, where
        /// nothing counts as aggregated. Process, final and metric filters are then applied to the
        /// main select in every case.
        /// </summary>
        private void ApplyCommonFilters(IBaseQuery baseQuery, FilterValuesAggregator filterValuesAggregator, bool toMainSelect = false)
        {
            if (baseQuery == null)
            {
                throw new ArgumentNullException(nameof(baseQuery));
            }

            if (filterValuesAggregator == null)
            {
                throw new ArgumentNullException(nameof(filterValuesAggregator));
            }

            var connectionInformation = baseQuery.Context.ResultConnection;
            ITypedExpression<ISqlExpression> GetColumn(string dimensionId) => baseQuery.Dimension(dimensionId);
            // Yields null when the query has no such dimension.
            ISqlExpression GetProcessColumn(string dimensionId) => baseQuery.Dimension(dimensionId)?.Expression;

            if (Record.IsOnDemand() && !toMainSelect)
            {
                // The on-demand connection falls back to the result connection when it is not set.
                var connectionInfo = baseQuery.Context.OnDemandConnection ?? connectionInformation;
                foreach (var part in baseQuery.Context.OnDemandResult.Query.Parts)
                {
                    ApplyCommonFilters(
                        part.Select,
                        item => part.Columns.GetValueOrDefault(item),
                        item => part.HasAggregation(item),
                        connectionInfo,
                        baseQuery,
                        filterValuesAggregator);
                }
            }
            else
            {
                ApplyCommonFilters(
                    baseQuery.Select,
                    GetColumn,
                    item => false,
                    connectionInformation,
                    baseQuery,
                    filterValuesAggregator);
            }

            ApplyProcessFilter(baseQuery.Select, GetProcessColumn, Parameters, connectionInformation, baseQuery);
            // Final filters whose key has no dimension in this query are dropped before they reach
            // the aggregator.
            var oldValues = Parameters.FinalFilters.Select(item => new {item, column = GetColumn(item.Key) })
                .Where(a => a.column != null)
                .Select(a => Pair.Create(a.item.Key, a.item.Value));
            filterValuesAggregator.Add(baseQuery.Select, oldValues, GetColumn, connectionInformation.DatabaseType, true);
            // Metric filters are joined with And, and the WHERE clause gets them only when at
            // least one exists.
            var filter = GetMetricFilters(baseQuery).Join(SqlExtensions.OpAnd).ToSqlMath();
            if (!filter.IsEmpty())
            {
                baseQuery.Select.AddWhere(filter);
            }
        }

        private void ApplyCommonFilters(SqlSelect select, Func<string, ITypedExpression<ISqlExpression>> getColumn, Func<string, bool> hasAggregation, ConnectionInformation connectionInformation, IBaseQuery query, FilterValuesAggregator filterValuesAggregator)
        {
            if (select == null)
            {
                throw new ArgumentNullException(nameof(select));
            }

            if (getColumn == null)
            {
                throw new ArgumentNullException(nameof(getColumn));
            }

            if (hasAggregation == null)
            {
                throw new ArgumentNullException(nameof(hasAggregation));
            }

            if (connectionInformation == null)
            {
                throw new ArgumentNullException(nameof(connectionInformation));
            }

            if (query == null)
            {
                throw new ArgumentNullException(nameof(query));
            }

            if (filterValuesAggregator == null)
            {
                throw new ArgumentNullException(nameof(filterValuesAggregator));
            }

            // The time filter is skipped during data load, for an infinite interval, or when no
            // time column name is set. It goes to HAVING when the target treats the time column as
            // aggregated.
            if (!IsDataLoad && !Parameters.TimeInterval.IsInfinity() && !string.IsNullOrEmpty(TimeColumnName))
            {
                var column = getColumn(TimeColumnName);
                var filter = Parameters.TimeInterval.CreateFilter(column.Expression, false);
                var having = hasAggregation(TimeColumnName);
                select.AddFilter(filter, having);
            }

            // Each user filter becomes a one-item list holding an IN filter over its values,
            // followed by Parameters.CommonFilters. Entries with no values, and keys that are not
            // items of the record, are skipped.
            FindUserFilters(Record, Parameters)
                .Select(item => new { item, whereIn = FilterValue.In(item.Value) })
                .Select(a => Pair.Create<string, IList<FilterValue>>(a.item.Key.Id, ToFilterList(a.whereIn)))
                .Concat(Parameters.CommonFilters)
                .Where(item => item.Value.Any())
                .ForEach(
                    item =>
                    {
                        var dim = Record.Items.GetItemOrDefault(item.Key);
                        if (dim != null)
                        {
                            // This flag is the inverse of the aggregation test. On the main
                            // select, hasAggregation is always false, so the flag is true there.
                            var having = !hasAggregation(dim.Id);
                            var column = getColumn(item.Key);
                            filterValuesAggregator.Add(select, item.Key, item.Value, column, connectionInformation.DatabaseType, having);
                        }
                    });
        }

        /// <summary>
        /// The filters set on the requested columns themselves, each on the record dimension it
        /// names; filters on dimensions the query lacks are left out.
        /// </summary>
        private IEnumerable<ISqlOperand> GetMetricFilters(IBaseQuery baseQuery)
        {
            // Values are rendered in the result connection's dialect. Each filter value becomes
            // its own operand, so one column filtered by two values contributes two terms to the
            // And chain built by the caller.
            var databaseType = baseQuery.Context.ResultConnection.DatabaseType;
            return Parameters.Series
                .SelectMany(column => column.Filters)
                .Where(filter => filter.Key.IsDimension)
                .Select(filter => new { filter, column = baseQuery.Dimension(filter.Key.DimensionId) })
                .Where(a => a.column != null)
                .SelectMany(a => a.filter.Value, (a, value) => (ISqlOperand)value.ToSqlOperands(a.column, databaseType).Math());
        }

        /// <summary>
        /// Wraps a single filter so that it fits the list-valued pairs of Parameters.CommonFilters.
        /// </summary>
        private static IList<FilterValue> ToFilterList(FilterValue filter)
        {
            return new List<FilterValue> { filter };
        }

        public bool ShouldApplyExternalFilters(ReaderParameters parameters, ConnectionInformation connectionInformation, IBaseQuery query)
        {
            if (parameters == null)
            {
                throw new ArgumentNullException(nameof(parameters));
            }

            if (connectionInformation == null)
            {
                throw new ArgumentNullException(nameof(connectionInformation));
            }

            // This branch covers every query type except on-demand paging, excluding only Redshift
            // grouped levels that hold a first/last aggregation. For those it returns true when
            // the two connections cannot share one query and the record has no custom query. Every
            // other case returns true.
            if (query.Context.Type != EQueryType.OnDemandPagging &&
                    (connectionInformation.DatabaseType != EDatabaseType.Redshift || query.Level.ToRecords || !query.Level.Any(item => FirstLastHelper.IsFirstLast(item.Aggregation))))
            {
                return !parameters.ConnectionInformation.CanMakeSingleQuery(connectionInformation) && !Record.UseCustomQuery();
            }
            return true;
        }
    }
}
