/*
 * Builds the limiting parts of a metric SQL query: top-N drill-down filters, paging and ordering.
 * ApplyTopFilter adds a condition derived from one result to the selects of later results that use
 * the drill-down filter, finding those selects through union branches, references and column
 * subselects with the two GetSelectForApplyTop overloads. ApplyPaging sets the select's record
 * count and start offset on ClickHouse; on other databases it may wrap the query and filter on a
 * row number ordered by GetOrderBy. ApplyOrderBy also uses GetOrderBy. All of them read settings
 * from Parameters and change the passed query objects in place.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using IxbeDor.Insight.DBCore.SqlLayer;
using IxbeDor.Insight.DBCore;
using IxbeDor.Insight.DataProcessing.Processes;
using IxbeDor.Insight.Common;
using IxbeDor.Insight.DataDefs.DataService;
using IxbeDor.Insight.DataDefs.DataService.RequestConfigurations;
using Newtonsoft.Json.Linq;

namespace IxbeDor.Insight.DataProcessing
{
	internal sealed partial class MetricReadersQueryBuilder
	{
		private void ApplyTopFilter(MetricResult result)
        {
            if (result == null)
            {
                throw new ArgumentNullException(nameof(result));
            }

            if (Parameters.DrillDownFilter == null)
            {
                throw new InvalidOperationException($"{nameof(Parameters)}.{nameof(Parameters.DrillDownFilter)} == null");
            }

            // On ClickHouse a temporary result table needs its own source per matching subselect;
            // sourcePerSubselect switches ApplyTopFilter to advancing through sourceResults.
            var sourcePerSubselect = Parameters.ConnectionInformation.DatabaseType == EDatabaseType.ClickHouse && result.Table.IsTemporary;

            var drillDownFilter = Parameters.DrillDownFilter;
            var filterDimensionId = drillDownFilter.DrillDown.Key.DimensionId;

            // Only results after result in this.Results that use the drill-down filter are
            // changed; if result is not in the list, SkipWhile consumes everything and nothing is
            // filtered.
            var queries = this.Results
                .SkipWhile(item => !ReferenceEquals(item, result))
                .Skip(1)
                .Where(item => item.Key.DrillDownFilterUsage != DrillDownFilterUsage.None);

            var sourceResults = new List<MetricResult>()
            {
                result
            };
            var useNullableEquiJoin = drillDownFilter.DrillDown.Key.UseNullableEquiJoin(Parameters);
            foreach (var query in queries)
            {
                // resultIndex picks the sourceResults entry for the first subselect: 1 when
                // sourcePerSubselect holds and the query's select reads the temporary table,
                // otherwise 0. It advances once per subselect only when sourcePerSubselect holds.
                var resultIndex = sourcePerSubselect && TableFinder.Find(query.Query.Select, result.Table) ? 1 : 0;

                var dimension = query.Query.Dimensions[filterDimensionId];

                // One query can yield several selects, such as one per union branch, and each gets
                // the top condition in its WHERE clause.
                IEnumerable<(SqlSelect select, ISqlExpression column)> subselects = GetSelectForApplyTop(
                        query.Query.Select, dimension.Expression, filterDimensionId);

                var not = query.Key.DrillDownFilterUsage == DrillDownFilterUsage.Include;

                foreach ((SqlSelect select, ISqlExpression column) in subselects)
                {
                    MetricResult filterResult = sourceResults[resultIndex];

                    ISqlExpression topCondition = QueryExtensions.BuildTopFilter(drillDownFilter, filterResult, column, useNullableEquiJoin, not);

                    select.AddWhere(topCondition);

                    if (sourcePerSubselect)
                    {
                        resultIndex++;
                    }
                }
            }
        }

        /// <summary>
        /// Yields the selects found by the two-argument overload first, then one pair per column
        /// subselect that reads directly from a table, paired with that subselect's column named
        /// columnName. Because this is an iterator, its null checks run only when enumeration
        /// starts.
        /// </summary>
        private static IEnumerable<(SqlSelect select, ISqlExpression column)> GetSelectForApplyTop(SqlSelect select, ISqlExpression column, string columnName)
        {
            if (select is null)
            {
                throw new ArgumentNullException(nameof(select));
            }

            if (column is null)
            {
                throw new ArgumentNullException(nameof(column));
            }

            IEnumerable<(SqlSelect select, ISqlExpression column)> source = GetSelectForApplyTop(select, column);

            foreach(var item in source)
            {
                yield return item;
            }

            // For each output column, the first node in preorder whose Owner is a SqlSelect counts
            // as that column's subselect. Columns with no such subselect, or whose subselect reads
            // from anything other than a SqlTable, are dropped.
            var result = select.Columns
                .Select(item => new
                {
                    item,
                    subselect = SqlNode.Preorder(item)
                        .Select(node => node.Owner as SqlSelect)
                        .Where(node => !(node is null))
                        .FirstOrDefault(),
                })
                .Where(a => !(a.subselect is null))
                .Select(a => new
                {
                    a.subselect,
                    table = a.subselect.Source as SqlTable
                })
                .Where(a => !(a.table is null))
                .Select(a => (a.subselect, (ISqlExpression)a.subselect.Column(columnName, null)));

            foreach (var item in result)
            {
                yield return item;
            }
        }

        /// <summary>
        /// Follows column down to the select that defines it. A column already listed in select, or
        /// any non-reference expression, ends the walk at select itself.
        /// </summary>
        private static IEnumerable<(SqlSelect select, ISqlExpression column)> GetSelectForApplyTop(SqlSelect select, ISqlExpression column)
        {
            if (select is null)
            {
                throw new ArgumentNullException(nameof(select));
            }

            if (column is null)
            {
                throw new ArgumentNullException(nameof(column));
            }

            SqlReference reference;
            if (select.Columns.Contains(column) || !((reference = column as SqlReference) is object))
            {
                return Sequence.Single((select, column));
            }

            // Union branches are matched by position. If the referenced expression is column 2 of
            // the first branch, column 2 of every other branch is used, and each branch is walked
            // recursively. An expression missing from the first branch yields nothing.
            if (select.Source is SqlUnion sqlUnion && reference.Expression is ISqlExpression referenceExpression)
            {
                var queries = sqlUnion.Queries.OfType<SqlSelect>().ToList();
                var firstQuery = queries.First();
                var columnIndex = firstQuery.Columns.IndexOf(reference.Expression);
                if (columnIndex == -1)
                {
                    return Enumerable.Empty<(SqlSelect select, ISqlExpression column)>();
                }

                var nested = GetSelectForApplyTop(firstQuery, referenceExpression);
                // Results from the other branches come first, followed by those from the first
                // branch.
                return queries
                    .Skip(1)
                    .Select(item => (item, subqueryColumn: item.Columns[columnIndex]))
                    .Select(a => GetSelectForApplyTop(a.item, a.subqueryColumn))
                    .Append(nested)
                    .SelectMany(item => item);
            }

            // A reference without an owning select yields an empty sequence.
            return reference.Owner is SqlSelect ownerQuery && reference.Expression is ISqlExpression referenceExpression2 ? GetSelectForApplyTop(ownerQuery, referenceExpression2) : Enumerable.Empty<(SqlSelect select, ISqlExpression column)>();
        }

        /// <summary>
        /// Returns source unchanged when paging is empty. Other databases go through the row-number
        /// overload, which adds a total-count column only when Parameters supports row counting for
        /// that database.
        /// </summary>
        private MetricMultiQuery ApplyPaging(MetricMultiQuery source, EDatabaseType? databaseType = null, Func<ColumnDrillDown, bool> hasField = null)
        {
            if (source == null)
            {
                throw new ArgumentNullException(nameof(source));
            }

            PagingOptions paging = Parameters.Paging;

            if (!paging.IsEmpty)
            {
                var dbType = databaseType ?? Parameters.ConnectionInformation.DatabaseType;
                switch (dbType)
                {
                    case EDatabaseType.ClickHouse:
                    {
                        int count = source.Select.TopRecordsCount;
                        // Caps the page by any existing top count. A negative count means no cap,
                        // so Size is used. With count 100, StartIndex 90 and Size 20, min(20, 10)
                        // gives 10 rows. With StartIndex at or past count, the result is 0.
                        source.Select.TopRecordsCount = count < 0 ? paging.Size : count > paging.StartIndex ? Math.Min(paging.Size, count - paging.StartIndex) : 0;
                        source.Select.StartFromRecord = paging.StartIndex;
                        return source;
                    }

                    default: return ApplyPaging(source, paging, Parameters.IsCalculateRowCountSupported(dbType), hasField);
                }
            }

            return source;
        }

        private MetricMultiQuery ApplyPaging(MetricMultiQuery source, PagingOptions paging, bool totalAmount, Func<ColumnDrillDown, bool> hasField = null)
        {
            if (source == null)
            {
                throw new ArgumentNullException(nameof(source));
            }

            if (paging.IsEmpty)
            {
                throw new ArgumentException("Paiging is empty.", nameof(paging));
            }

            // count is null when no total is wanted. Otherwise it is a constant equal to an
            // existing non-negative top count, or a count expression built from SqlExtensions.One.
            ISqlExpression count = totalAmount ? source.Select.TopRecordsCount >= 0 ? (ISqlExpression)new SqlConstant(source.Select.TopRecordsCount) : SqlExtensions.One.Count(false, SqlExtensions.One) : null;

            Action<SqlSelect, ISqlExpression> prepend = (select, expr) => select.Columns.Insert(0, expr);
            // add inserts count as the first column, and only when a count was built.
            Action<SqlSelect> add = select => { if (count is object) { prepend(select, count); } };

            bool selectTop = source.Select.TopRecordsCount >= 0 && source.Select.TopRecordsCount <= paging.Size;
            // Tooltip requests just take page-size rows from the start, ignoring StartIndex.
            if (!paging.IsEmpty && Parameters.Source == EDataRequestSource.Tooltip)
            {
                source.Select.TopRecordsCount = paging.Size;
                add(source.Select);
                return source;
            }

            // The query stays unsliced, apart from the count column, when an existing top already
            // fits in one page. It also stays unsliced when the query is neither a
            // translation-table query nor one with exactly one drill-down accepted by hasField; a
            // missing hasField accepts every drill-down.
            if (selectTop
                || !(Parameters.IsTranslationTableQuery || (source.DrillDowns.Count <= 1 && source.DrillDowns.Keys.Any(dd => hasField?.Invoke(dd) ?? true))))
            {
                add(source.Select);
                return source;
            }

            // A first page without a total count needs no row numbers; a top count of the page
            // size is enough.
            if (paging.IsFirst && count is null)
            {
                source.Select.TopRecordsCount = paging.Size;
                return source;
            }

            var select = source.Select;
            // From here the original select becomes the inner query of a wrapper: count and row
            // number are computed inside it and read by reference from the outer select.
            var metricMultiQuery = source.Wrap();

            if (count is object)
            {
                add(select);
                prepend(metricMultiQuery.Select, count.Reference(select));
            }

            // Row numbers follow the requested sort order. With no sort items, ordering by a
            // constant subselect is used instead, so the window always has an ordering.
            var rowNumber = SqlExtensions.RowNumber(Sequence.Otherwise(GetOrderBy(source, hasField), new[] { new SqlOrderBy(new SqlSelect(null, new[] { SqlExtensions.One }, null, null, null, null, null)) }));
            select.Columns.Add(rowNumber);

            // Row numbers start at 1 while StartIndex is zero-based, so both bounds get +1.
            // StartIndex 20 and EndIndex 29 keep rows 21 through 30, because BETWEEN is inclusive.
            var startRow = new SqlConstant(paging.StartIndex + 1);
            var endRow = new SqlConstant(paging.EndIndex + 1);
            SqlMathExpression operation = SqlOperator.GetBetween(rowNumber.Reference(select), startRow, endRow).ToSqlMath();
            metricMultiQuery.Select.AddWhere(operation);

            return metricMultiQuery;
        }

        /// <summary>
        /// Appends to the select's ORDER BY only the sort items it does not already contain.
        /// </summary>
        private void ApplyOrderBy(MetricMultiQuery query, Func<ColumnDrillDown, bool> hasField = null)
        {
            if (query == null)
            {
                throw new ArgumentNullException(nameof(query));
            }

            IEnumerable<SqlOrderBy> result = GetOrderBy(query, hasField);

            query.Select.OrderItems.AddRange(result);
        }
        
        private IEnumerable<SqlOrderBy> GetOrderBy(MetricMultiQuery query, Func<ColumnDrillDown, bool> hasField = null)
        {
            if (query == null)
            {
                throw new ArgumentNullException(nameof(query));
            }

            // Sort keys that are column drill-downs are kept only if hasField accepts them; all
            // other keys pass, and every key passes when hasField is null. Each kept entry may
            // expand into several ORDER BY items through the three-argument overload.
            var result = Parameters.Sorting
                .Select(item => new
                {
                    item,
                    drilldown = item.Key as ColumnDrillDown
                })
                .Where(a => hasField is null || a.drilldown is null || hasField.Invoke(a.drilldown))
                .SelectMany(a => GetOrderBy(query, a.item.Key, a.item.Value),
                            (a, orderBy) => orderBy);

            // Items are compared by expression: among duplicates only the first is kept, and items
            // already in the select's OrderItems are dropped. The sequence is lazy, so it reflects
            // OrderItems as they are when enumerated.
            return result
                .Distinct(Comparers.Create<SqlOrderBy, ISqlExpression>(item => item.Expression.As<ISqlExpression>()))
                .Except(query.Select.OrderItems, Comparers.Create<SqlOrderBy, ISqlExpression>(item => item.Expression.As<ISqlExpression>()));
        }

    }
}
