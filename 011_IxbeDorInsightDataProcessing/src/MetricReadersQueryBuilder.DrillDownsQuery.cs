/*
 * Builds the SQL query that reads drill-down values for a drill-down table key, along with the
 * result type of each drill-down column. Results whose drill-down columns exactly match the
 * requested set each become a SELECT, and several of them are combined with UNION. When no result
 * matches exactly, the results sharing the most columns are joined together instead. Requested
 * columns are then paired with the chosen query's columns by sorted position, so every SELECT must
 * list its columns in OrderByDrillDownSelector order.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using IxbeDor.Insight.Common;
using IxbeDor.Insight.DataDefs;
using IxbeDor.Insight.DBCore.SqlLayer;

namespace IxbeDor.Insight.DataProcessing
{
    internal sealed partial class MetricReadersQueryBuilder
    {
        /// <summary>
        /// Returns a query plus typed expressions keyed by requested drill-down; a null key throws
        /// ArgumentNullException.
        /// </summary>
        private IDrillDownsQuery<ISqlQuery> CreateDrillDownsQuery(
            DrillDownTableKey key,
            IEnumerable<ColumnDrillDown> drilldowns = null)
        {
            if (key == null) throw new ArgumentNullException(nameof(key));
            // A null drilldowns argument requests every drill-down of the key; duplicates in a
            // given sequence collapse into one entry in the set.
            var queryDrillDowns = drilldowns?.ToHashSet().AsReadOnly() ?? key.DrillDowns;
            // Only results whose drill-down keys equal the requested set exactly, with nothing
            // missing and nothing extra, become candidate SELECTs.
            var queries = key.Results.Where(result => result.DrillDowns.Keys.SetEquals(queryDrillDowns))
                .Select(result => new 
                {
                    result,
                    // Only the drill-down columns, in the order the pairing below relies on (no
                    // drill-down table holds context columns).
                    fields = result.DrillDowns.OrderBy(pair => OrderByDrillDownSelector(pair.Key)).Select(
                        pair => pair.Value.Expression)
                })
                .Select(a => new SqlSelect(a.result.Table, a.fields))
                .ToList();

            // The types a requested column has across all results are merged by
            // MetadataType.ResultOf, so one type is produced per column key.
            var types = key.Results   
                .SelectMany(result => result.DrillDowns) //collection of all result drilldown columns
                .Where(a => queryDrillDowns.Contains(a.Key))
                .GroupBy(
                    a => a.Key.Key,
                    a => a.Value.Type)
                .Select(group => new { group, type = MetadataType.ResultOf(group) })
                .Select(a => Pair.Create(a.group.Key, a.type))
                .ToDictionary();
            SqlSelect union = null;
            // No exact match exists, so the query is assembled from partially matching results
            // instead; First throws if no result shares any requested column.
            if (queries.Count == 0)
            {
                // Results with more shared columns sort first, which makes the widest partial
                // match the base table of the join.
                var results = key.Results
                    .Select(result => new
                    {
                        result,
                        intersection = new HashSet<ColumnDrillDown>(result.DrillDowns.Keys.Intersect(queryDrillDowns))
                    })
                    .Where(a => a.intersection.Any())
                    .OrderByDescending(a => a.intersection.Count)
                    .Select(a => new
                    {
                        a.result,
                        joinColumns = a.result.DrillDowns
                            .Where(drilldown => a.intersection.Contains(drilldown.Key))
                            .ToDrillDownDictionary()
                    })
                    .Select(a => new { a.result, a.joinColumns })
                    .ToList();

                var first = results.First();
                var table = first.result.Table;
                var columns = first.joinColumns.ToDrillDownDictionary();
                // Each further result is right-outer-joined on equality of every base join column,
                // combined with AND.
                var joins = results.Skip(1)
                    .Select(result => new SqlJoin(
                        // TableDrillDown might have another column order, so we order it by results columns order
                        SqlJoinType.RightOuter, result.result.Table, columns
                            .Select(drilldown => result.result.DrillDowns[drilldown.Key].Expression.AsSqlExpression().MakeEquals(drilldown.Value.Expression, true))
                            .Join<ISqlOperand>(SqlExtensions.OpAnd).ToSqlMath()))
                    .ToList();

                union = new SqlSelect(table,
                    columns.OrderBy(item => OrderByDrillDownSelector(item.Key))
                        .Select(item => item.Value.Expression.AsSqlExpression()),
                    joins: joins);
            }
            else
            {
                union = queries.First();
            }

            // Zip pairs by position, which relies on the chosen query's columns following the same
            // sort order as the requested drill-downs.
            var links = queryDrillDowns.OrderBy(OrderByDrillDownSelector)
                .Zip(union.Columns, Pair.Create)
                .ToDictionary();

            // This projection is lazy, so links and types are looked up only when the returned
            // query enumerates it.
            var types1 = queryDrillDowns.Select(item => new { item, expr = links[item] })
                .Select(a => new
                {
                    a,
                    type = types[a.item.Key]
                })
                .Select(a => Pair.Create(a.a.item, TypedExpression.Typed(a.a.expr, a.type)));

            // With zero or one exact match the single SELECT (or the join) is used; two or more
            // exact matches become a UNION.
            return new DrillDownsQuery<ISqlQuery>(queries.Count < 2 ? (ISqlQuery)union : new SqlUnion(queries), types1, null);
        }
    }
}
