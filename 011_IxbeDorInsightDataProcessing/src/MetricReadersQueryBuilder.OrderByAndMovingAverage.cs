/*
 * Builds SQL pieces for metric reader queries: ORDER BY keys for a sorted column, COALESCE
 * wrappers that fill absent aggregation values, and moving-average queries. BuildMovingAverage
 * turns the key's moving average off and adds the interval drill-down to get one row per period,
 * then averages that result. When the key has drill-downs, it right-joins a distinct drill-down
 * query from GetMovingAverageDrillDownsQuery. The join condition comes from
 * GetMovingAverageDrillDownsJoin, so each output row averages only the source rows inside its own
 * window.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

using IxbeDor.Insight.Common;
using IxbeDor.Insight.Common.TypeUtils;
using IxbeDor.Insight.DataBaseManager;
using IxbeDor.Insight.DataDefs.Components;
using IxbeDor.Insight.DBCore.SqlLayer;

using Newtonsoft.Json.Linq;

namespace IxbeDor.Insight.DataProcessing
{
    internal sealed partial class MetricReadersQueryBuilder
    {
        /// <summary>
        /// Returns the ORDER BY keys for one column, or EmptyOrderBy when the column has no
        /// expression in the query.
        /// </summary>
        private SqlOrderBy[] GetOrderBy(MetricMultiQuery query, ReaderColumn column, SortOptions sort)
        {
            // Captures sort so that every key built here uses the same direction.
            SqlOrderBy Create(ISqlExpression k)
                => new SqlOrderBy(k, sort.Direction());

            if (query == null)
            {
                throw new ArgumentNullException(nameof(query));
            }

            if (column == null)
            {
                throw new ArgumentNullException(nameof(column));
            }

            // A drill-down with a source series is ordered by that series' result expression, not
            // by its own value.
            if ((column as ColumnDrillDown)?.SourceSeries != null)
            {
                if (!query.Results.TryGetValue(((ColumnDrillDown)column).SourceSeries, out var dSource))
                {
                    return EmptyOrderBy;
                }

                var columns = query.DrillDowns.Keys;

                // Only the last drill-down with a source series gets this ordering. For
                // drill-downs [A(series), B, C(series)], A's loop reaches C and returns empty,
                // while C's loop finds nothing later and orders by C's series.
                for (int i = columns.IndexOf((ColumnDrillDown)column) + 1; i < columns.Count; ++i)
                {
                    if (columns[i].SourceSeries != null)
                    {
                        return EmptyOrderBy;
                    }
                }

                return new SqlOrderBy[] { Create(dSource.Expression) };
            }

            ITypedExpression<ISqlExpression> source = null;

            if (column is ColumnDrillDown dDrillDown && !query.Source.DrillDowns.TryGetValue(dDrillDown, out source))
            {
                return EmptyOrderBy;
            }

            // A column that is not a drill-down is treated as an aggregation through a direct
            // cast.
            if (!(column is ColumnDrillDown) && !query.Source.Results.TryGetValue((ColumnAggregation)column, out source))
            {
                return EmptyOrderBy;
            }

            var key = Create(source.Expression);

            // With translation sorting and a translation present, the translation is the primary
            // key and the raw expression breaks ties.
            return (sort.ByTranslation && query.Source.Translations.TryGetValue(column, out var translation))
                ? new SqlOrderBy[] { Create(translation.Expression), key }
                : new SqlOrderBy[] { key };
        }

        /// <summary>
        /// Wraps the expression in COALESCE according to the column's fill type, so NULLs come out
        /// as zero or as the fixed value.
        /// </summary>
        private static ITypedExpression<ISqlExpression> ApplyAbsentValuesFillType(ColumnAggregation column, ITypedExpression<ISqlExpression> expr)
        {
            if (column == null)
            {
                throw new ArgumentNullException(nameof(column));
            }

            if (expr == null)
            {
                throw new ArgumentNullException(nameof(expr));
            }

            // For a subquery, the first select column is rewritten in place (the select object is
            // mutated) by recursing with it typed as nullable float. The outer expression is then
            // retyped to match.
            if (expr.Expression.As<SqlSelect>() is SqlSelect select)
            {
                if (!select.Columns.Any())
                {
                    throw new InvalidOperationException($"!{nameof(select)}.{nameof(select.Columns)}.Any()");
                }

                var newSelectExpr = ApplyAbsentValuesFillType(
                    column,
                    select.Columns[0].Typed(MetadataType.NullableFloat));

                select.Columns[0] = newSelectExpr.Expression;

                return expr.Expression.Typed(newSelectExpr.Type);
            }

            bool isNumeric = expr.Type.IsNumeric(), isString = expr.Type.Kind == ETypeKind.String;

            switch (column.AbsentValuesFillType)
            {
                case EAbsentValuesFillType.Zero:
                    // Numeric and string values are coalesced with zero directly, with the type
                    // taken as the result of the expression type and Int. Other types are
                    // converted to string first so both COALESCE operands agree.
                    return isNumeric || isString
                        ? expr.Transform(item => new ISqlExpression[] { item, SqlExtensions.Zero }.Coalesce(), MetadataType.ResultOf(expr.Type, MetadataType.Int))
                        : expr.Transform(item => new ISqlExpression[] { SqlExtensions.ToString(item), SqlExtensions.Zero }.Coalesce(), MetadataType.String);

                case EAbsentValuesFillType.FixedValue:
                    // When the fixed value parses, the constant's type comes from the parsed
                    // value, and the result type is combined with it.
                    object? fixedValue = column.ParseFixedValue();

                    if (fixedValue != null)
                    {
                        var fixedValueType = MetadataType.FromValue(fixedValue, nullable: false);

                        return isNumeric || isString
                            ? expr.Transform(item => new ISqlExpression[] { item, new SqlConstant(fixedValue) }.Coalesce(), MetadataType.ResultOf(expr.Type, fixedValueType))
                            : expr.Transform(item => new ISqlExpression[] { SqlExtensions.ToString(item), new SqlConstant(fixedValue) }.Coalesce(), MetadataType.ResultOf(MetadataType.String, fixedValueType));
                    }

                    // When parsing yields null, the raw FixedValue text is used as a constant, and
                    // the result is always a nullable string.
                    return isString
                        ? expr.Transform(item => new ISqlExpression[] { item, new SqlConstant(column.FixedValue) }.Coalesce(), MetadataType.NullableString)
                        : expr.Transform(item => new ISqlExpression[] { SqlExtensions.ToString(item), new SqlConstant(column.FixedValue) }.Coalesce(), MetadataType.NullableString);

                // Other fill types return the expression unchanged.
                default:
                    return expr;
            }
        }

        /// <summary>
        /// Builds the moving-average query for a key; the key must have ApplyMovingAverage set.
        /// </summary>
        private MetricQuery BuildMovingAverage(MetricResultKey key)
        {
            if (key == null)
            {
                throw new ArgumentNullException(nameof(key));
            }

            if (!key.ApplyMovingAverage)
            {
                throw new ArgumentException($"!{nameof(key)}.{nameof(key.ApplyMovingAverage)}", nameof(key));
            }

            var mvDrillDown = GetDrillDown(key.MovingAverage.IntervalType);
            // Builds the underlying query: moving average off, the interval-type drill-down added
            // so each period becomes a row, and the same interval.
            var query = key
                .DoNotApplyMovingAverage()
                .AddDrillDowns(new ColumnDrillDown[] { mvDrillDown })
                .ChangeInterval(key.Interval);

            var result = GetResult(query);
            // The average becomes the first select column; drill-down columns follow it.
            var avgResult = result.Result.AsType(MovingAverageResultType).Average().Typed(MovingAverageResultType);
            var results = (ReadOnlyDictionary<ColumnDrillDown, ITypedExpression<ISqlExpression>>?)null;
            var queryColumns = new List<ISqlExpression>(key.DrillDowns.Count + 1) { avgResult.Expression };
            var selectGroupBy = (IEnumerable<ISqlExpression>?)null;
            var selectJoins = (IEnumerable<SqlJoin>?)null;
            var selectWhere = (IEnumerable<ISqlOperand>?)null;
            var metricResultQueries = new List<IQueryResult<ISqlQuery>>();

            // Without drill-downs, the select averages the whole result table into one row, with
            // no grouping, join or filter.
            if (key.DrillDowns.Any())
            {
                var movingAverageQuery = GetMovingAverageDrillDownsQuery(key, result);

                metricResultQueries.AddRange(movingAverageQuery.Queries);

                results = movingAverageQuery.DrillDowns
                    .Alias(movingAverageQuery.Query)
                    .ToDictionary().AsReadOnly();

                var resultsExpr = results.Values.Expressions().ToList();

                queryColumns.AddRange(resultsExpr);

                // Grouping by the joined drill-down columns yields one average per drill-down
                // combination.
                selectGroupBy = resultsExpr;
                selectJoins = new SqlJoin[] { GetMovingAverageDrillDownsJoin(key, result, movingAverageQuery) };

                var frequency = key.Frequency();

                // With a frequency, rows are kept only when their period end (start plus one
                // frequency unit) is after the requested From. For monthly data, a January row
                // ends on Feb 1 and is kept when Feb 1 is after From.
                if (frequency != null)
                {
                    var rightKey = key.WithoutMovingAverage();
                    var leftExpr = movingAverageQuery
                        .DrillDownAlias(new DrillDownKey(frequency.Value)).Expression
                        .DateAdd(frequency.Value, 1);

                    selectWhere = new ISqlOperand[] { leftExpr, SqlExtensions.OpGreaterThan, new SqlConstant(rightKey.Interval.From) };
                }
            }

            var select = new SqlSelect(
                result.Table,
                queryColumns,
                selectGroupBy,
                selectJoins,
                null,
                selectWhere);

            // The drill-down queries collected above are passed along with the select so they are
            // emitted with it.
            return new MetricQuery(select, avgResult, results, metricResultQueries);
        }

        /// <summary>
        /// Produces the distinct combinations of the key's drill-downs. The expressions are
        /// re-bound to a copy of the source table, so this query reads its own table instance while
        /// the outer select reads result.Table.
        /// </summary>
        private IDrillDownsQuery<ISqlQuery> GetMovingAverageDrillDownsQuery(MetricResultKey key, MetricResult source)
        {
            if (key == null)
            {
                throw new ArgumentNullException(nameof(key));
            }

            if (source == null)
            {
                throw new ArgumentNullException(nameof(source));
            }

            var queries = new List<IQueryResult<ISqlQuery>>();
            // GetTableCopy may add prerequisite queries to this list, which is returned for the
            // caller to collect.
            var table = GetTableCopy(source, queries);
            var drillDowns = source
                .DrillDowns
                .Where(item => key.DrillDowns.Contains(item.Key))
                .ChangeValueType(item => item.Expression.CreateCopy(table).Typed<ISqlExpression>(item.Type))
                .ToDrillDownDictionary().AsReadOnly();

            var joins = (IEnumerable<SqlJoin>?)null;

            // When all time intervals must be shown, timed drill-downs are taken from generated
            // date values through a cross join. Periods without data still get a row.
            if (Parameters.ShowAllTimeIntervals != EShowAllTimeIntervals.None)
            {
                if (key.DrillDowns.Any(item => item is ColumnTimeDrillDown))
                {
                    var valuesQuery = key.BuildDateTimeValuesQuery();

                    drillDowns = drillDowns.ChangeValue(item => item.Key.Key.IsTimed
                        ? valuesQuery.DrillDownAlias(item.Key.Key)
                        : item.Value).ToDrillDownDictionary().AsReadOnly();

                    joins = new[] { SqlJoin.Cross(valuesQuery.Query) };
                }
            }

            // Distinct keeps one row per drill-down combination.
            var select = new SqlSelect(
                    table,
                    drillDowns.Values.Expressions(),
                    null,
                    joins)
                { Distinct = true };

            return new DrillDownsQuery<ISqlQuery>(select, drillDowns, queries);
        }

        /// <summary>
        /// Builds the right-join condition that matches source rows to each drill-down row's
        /// moving-average window.
        /// </summary>
        private SqlJoin GetMovingAverageDrillDownsJoin(
            MetricResultKey key,
            MetricResult source,
            IDrillDownsQuery<ISqlQuery> query)
        {
            if (key == null)
            {
                throw new ArgumentNullException(nameof(key));
            }

            if (source == null)
            {
                throw new ArgumentNullException(nameof(source));
            }

            if (query == null)
            {
                throw new ArgumentNullException(nameof(query));
            }

            // Each non-timed drill-down must be equal between the source row and the drill-down
            // row.
            var nonTimedClauses = query.DrillDowns.Where(item => !item.Key.Key.IsTimed)
                .Select(item => new { item, left = source.DrillDowns[item.Key] })
                .Select(a => new { a, right = a.item.Value.Alias(query.Query) })
                .Select(a => GetEqualsCondition(a.a.item.Key.Key, a.a.left.Expression, a.right.Expression));

            var column = key.MovingAverage.IntervalType;
            var count = key.MovingAverage.IntervalCount;
            var expr = source.DrillDowns[column].Expression;
            var freq = key.Frequency();
            // No frequency gives one window of MovingAverage length ending at key.Interval.To,
            // with the end excluded. With a moving-average drill-down, source values fall between
            // the row's value minus count−1 units and the row's value, inclusive; for count 3 and
            // March, that is January to March. Otherwise the window ends at the period end and
            // goes back one MovingAverage span, end excluded.
            var dateClauses =
                freq == null
                    ? expr.GetIntervalFilter(
                        key.Interval.To.AddInterval(-key.MovingAverage),
                        key.Interval.To,
                        includeEnd: false)

                    : key.HasMovingAverageDrillDown()
                        ? SqlOperator.GetBetween(
                            expr,
                            query.DrillDownAlias(new DrillDownKey(column)).Expression.DateAdd(column, 1 - count),
                            query.DrillDownAlias(new DrillDownKey(column)).Expression)

                        : expr.GetIntervalFilter(
                            query.DrillDownAlias(new DrillDownKey(freq.Value)).Expression.DateAdd(freq.Value, 1).DateAdd(-key.MovingAverage),
                            query.DrillDownAlias(new DrillDownKey(freq.Value)).Expression.DateAdd(freq.Value, 1),
                            includeEnd: false);

            // A right join keeps every drill-down row even when no source rows match. All
            // conditions are combined with AND.
            return SqlJoin.Right(query.Query, nonTimedClauses.Append(dateClauses).JoinMany(SqlExtensions.OpAnd).ToArray().Math());
        }
    }
}
