/*
 * Merges several query result tables into one ResultTable whose rows line up drill-down values
 * across tables. Join returns a lone table unchanged; otherwise GetPartialRows groups the
 * non-translation tables into levels, one per drill-down key prefix. JoinPart full-joins each
 * level's tables on their shared drill-down values, using CreateComparer and CoalesceIdxs to match
 * columns. Joined series sit in input table order, then each table's own series order, and
 * OrderByMappings relies on that layout to reorder cells before translation series are inserted.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using IxbeDor.Insight.Common;
using IxbeDor.Insight.DataProcessing;
using IxbeDor.Insight.DBCore.SQLLayer;
using Comparers = IxbeDor.Insight.Common.Comparers;

namespace Ixbedor.Insight.Node
{
    internal sealed class ResultTablesJoiner
    {
        public static ResultTable Join(ICollection<Tuple<ObjectQueryParameters, ResultTable>> results, ObjectQueryParameters parameters, bool crossJoin, IReadOnlyList<ResultSeriesMapping> mappings, LogWriter log)
        {
            if (results == null)
            {
                throw new ArgumentNullException("results");
            }

            if (parameters == null)
            {
                throw new ArgumentNullException("parameters");
            }

            // When mappings are given there must be exactly one per requested series, since each
            // mapping fills one output cell position.
            if (mappings != null && mappings.Count != parameters.Serieses.Count)
            {
                throw new ArgumentException("mappings.Count != parameters.Serieses.Count");
            }

            // A single table is returned as is, so no mapping reorder or translation insertion
            // happens on this path even when mappings are supplied.
            if (results.Count == 1)
            {
                return results.Single().Item2;
            }

            // Translation tables take no part in the join; they are only used further down, and
            // only when mappings exist.
            var rowsPartsSrc = GetPartialRows(results.Where(item => !item.Item1.IsTranslationTable()).ToList(), parameters, crossJoin);
            // Each level becomes a pair of its drill-down prefix and its joined rows; the sequence
            // is lazy and is evaluated by AddRange.
            var rowsParts = rowsPartsSrc.Select(item => new { item, partialRows = JoinPart(item, log) }).Select(a => Pair.Create(a.item.DrillDowns, a.partialRows));

            var result = new ResultTable(null, null, null, null);
            result.PartialRows.AddRange(rowsParts);

            if (parameters.CalculateTotalsMode.HasFlag(CalculateTotalsMode.Totals))
            {
                // Totals of every input table, translation tables included, are concatenated in
                // input order.
                var totals = results.SelectMany(item => item.Item2.TotalCells);
                result.TotalCells.AddRange(totals);
            }

            if (mappings != null)
            {
                // Reordering runs before translation insertion because Order leaves an empty
                // placeholder cell at each translation mapping's position.
                OrderByMappings(result, mappings, results);
                
                var translationTables = results
                    .Select((item, idx) => Tuple.Create(item.Item1, item.Item2, idx))
                    .Where(item => item.Item1.IsTranslationTable())
                    .ToList();

                if (translationTables.Any())
                {
                    var parts = new ResultTablePartsJoiner(parameters);
                    parts.InsertTranslationSeries(result, translationTables, mappings);
                }
            }

            return result;
        }

        private static void OrderByMappings(ResultTable table, IReadOnlyList<ResultSeriesMapping> mappings, ICollection<Tuple<ObjectQueryParameters, ResultTable>> results)
        {
            if (table == null)
            {
                throw new ArgumentNullException("table");
            }
            if (mappings == null)
            {
                throw new ArgumentNullException("mappings");
            }
            if (results == null)
            {
                throw new ArgumentNullException("results");
            }

            var parameters = results.Select(item => item.Item1).ToList();

            // Records where each table's series begin in the joined row; translation tables add no
            // width. Example: tables with 2 series, a translation table and 3 series give starts
            // 0, 2, 2.
            var firstIndexByParameters = new List<int>();
            int idx = 0;
            foreach (ObjectQueryParameters query in parameters)
            {
                firstIndexByParameters.Add(idx);
                if (!query.IsTranslationTable())
                {
                    idx += query.Serieses.Count;
                }
            }

            var indexes = new List<int?>(mappings.Count);

            for (int i = 0; i < mappings.Count; i++)
            {
                ResultSeriesMapping resultSeriesMapping = mappings[i];
                if (parameters[resultSeriesMapping.ParametersIndex].IsTranslationTable())
                {
                    indexes.Add(null);
                    continue;
                }
                // Continuing the example, a mapping with ParametersIndex 2 and SeriesIndex 1 reads
                // joined cell 2 + 1 = 3.
                int newIdx = firstIndexByParameters[resultSeriesMapping.ParametersIndex] + resultSeriesMapping.SeriesIndex;
                indexes.Add(newIdx);
            }

            // Rows and totals are reordered in place with the same index list, so their cell
            // positions stay consistent.
            foreach (ResultRow row in table.GetRows())
            {
                Order(row.Values, indexes);
            }

            if (table.TotalCells != null && table.TotalCells.Any())
            {
                Order(table.TotalCells, indexes);
            }
        }

        private static void Order(ItemCollection<ResultCell> cells, IList<int?> indexes)
        {
            if (cells == null)
            {
                throw new ArgumentNullException("cells");
            }
            if (indexes == null)
            {
                throw new ArgumentNullException("indexes");
            }

            // A snapshot is needed because cells are overwritten in place while old positions are
            // still being read.
            var oldCells = cells.ToList();
            // Pads when there are more mappings than cells. When there are more cells than
            // mappings, cells past indexes.Count keep their old values. Example: cells [a,b,c]
            // with indexes [2,null,0] become [c,Empty,a].
            int missingCellsCount = indexes.Count - cells.Count;
            if (missingCellsCount > 0)
            {
                cells.AddRange(Enumerable.Repeat(ResultCell.Empty, missingCellsCount));
            }

            for (int i = 0; i < indexes.Count; i++)
            {
                int? idx = indexes[i];
                cells[i] = idx != null ? oldCells[idx.Value] : ResultCell.Empty;
            }
        }

        private static ItemCollection<ResultRow> JoinPart(Partial partials, LogWriter log)
        {
            if (partials == null)
            {
                throw new ArgumentNullException("partials");
            }

            // Folds the level's tables left to right; the first part seeds the result and each
            // later part is full-joined onto it.
            RowSetsPart<ObjectQueryParameters, IQueryColumn> result = null;
            foreach (PartialRows partial in partials.Items)
            {
                IEnumerable<QueryDrillDown> queryDrillDowns = partial.DrillDowns.Select(item => partial.Parameters.DrillDowns[item]);
                // Column list puts this table's drill-down columns for its partial key first, then
                // all of its series.
                var columns = new List<IQueryColumn>();
                columns.AddRange(queryDrillDowns);
                columns.AddRange(partial.Parameters.Serieses);
                IList<ItemCollection<object>> values = RowSetsJoiner.ExtractValues(partial.Rows);
                RowSetsPart<ObjectQueryParameters, IQueryColumn> part = RowSetsPart.Create(partial.Parameters, columns, values);
                if (result == null)
                {
                    result = part;
                }
                else
                {
                    JoinConditionPlan<RowSetsPartRow<ObjectQueryParameters, IQueryColumn>> comparer = CreateComparer(result, part);
                    // A full join keeps rows found on only one side; the missing side's columns
                    // are then read as null, which is why drill-downs are coalesced below.
                    result = RowSetsJoiner.Join(result, part, comparer, EJoinType.FullJoin, log);
                }
            }

            var drillDownAccessors = new List<Func<ItemCollection<object>, ResultDrillDown>>();
            var seriesAccessors = new List<Func<ItemCollection<object>, ResultCell>>();

            // Each drill-down of the level reads the first non-null value among all source columns
            // holding that key, because a full join leaves one side empty on unmatched rows.
            foreach (var key in partials.DrillDowns)
            {
                List<int> coalesce = CoalesceIdxs(result, key);
                Func<ItemCollection<object>, ResultDrillDown> accessor;

                if (key.IsTimed)
                {
                    // Timed keys are cast to DateTime? and carry the key's frequency; other keys
                    // get no frequency.
                    accessor = row => new ResultDrillDown((DateTime?)Coalesce(row, coalesce), key.Frequency);
                }
                else
                {
                    accessor = row => new ResultDrillDown(Coalesce(row, coalesce), null);
                }

                drillDownAccessors.Add(accessor);
            }

            // Series accessors are added per table, then per series, which produces the cell
            // layout OrderByMappings expects.
            foreach (var partialRows in partials.Items)
            {
                foreach (QuerySeries series in partialRows.Parameters.Serieses)
                {
                    // Links maps each source's parameters and column to that column's position in
                    // the joined row.
                    int idx = result.Links[partialRows.Parameters][series];
                    Func<ItemCollection<object>, ResultCell> accessor = row => new ResultCell(row[idx]);

                    seriesAccessors.Add(accessor);
                }
            }

            return result
                .GetRows()
                .Select(row => new { row, drillDowns = drillDownAccessors.Select(item => item(row)) })
                .Select(a => new { a.row, a.drillDowns, series = seriesAccessors.Select(item => item(a.row)) })
                .Select(a => new ResultRow(a.drillDowns, a.series))
                .ToItemCollection();
        }

        /// <summary>
        /// Collects, for every source in the part that has the given drill-down key, the joined
        /// column index of that key. The list is empty when no source has it.
        /// </summary>
        private static List<int> CoalesceIdxs(RowSetsPart<ObjectQueryParameters, IQueryColumn> part, DrillDownKey key)
        {
            if (part == null)
            {
                throw new ArgumentNullException("part");
            }

            var result = new List<int>();

            foreach (var pair in part.Links)
            {
                QueryDrillDown drillDown;
                int idx;
                if (pair.Key.DrillDowns.TryGetItem(key, out drillDown) && pair.Value.TryGetValue(drillDown, out idx))
                {
                    result.Add(idx);
                }
            }

            return result;
        }

        private static List<Partial> GetPartialRows(IList<Tuple<ObjectQueryParameters, ResultTable>> results, ObjectQueryParameters parameters, bool crossJoin = true)
        {
            if (results == null)
            {
                throw new ArgumentNullException("results");
            }

            if (parameters == null)
            {
                throw new ArgumentNullException("parameters");
            }

            var result = new List<Partial>();
            // Chooses the levels: with subtotals, one level per prefix from 1 key up to all keys;
            // without subtotals, only the full key set. Example: 3 drill-downs give levels 1, 2, 3
            // with subtotals and only level 3 without. With no drill-downs, only level 0 is
            // produced.
            int startPartialIndex = parameters.DrillDowns.Any() ? 1 : 0;
            if (!parameters.CalculateSubTotals)
            {
                startPartialIndex = parameters.DrillDowns.Count;
            }
            var keys = parameters.DrillDowns.Keys();

            for (int i = startPartialIndex; i <= keys.Count; i++)
            {
                // The level uses the first i keys of the requested drill-downs as its prefix.
                HashSet<DrillDownKey> partialKeys = keys.Take(i).ToHashSet();

                var pppp = new List<PartialRows>();
                foreach (Tuple<ObjectQueryParameters, ResultTable> tableInfo in results)
                {
                    // Picks the table's most detailed partial whose keys all fall within the
                    // prefix. If none fits, the default pair has a null Key and a null Value.
                    var partialRow = tableInfo.Item2.PartialRows
                        .Where(item => partialKeys.IsSupersetOf(item.Key))
                        .OrderByDescending(item => item.Key.Count)
                        .FirstOrDefault();

                    var rows = partialRow.Value;
                    // Rows are treated as missing when there are none or when every row has
                    // neither drill-downs nor values.
                    if (rows == null || rows.Sum(item => item.DrillDowns.Count + item.Values.Count) == 0)
                    {
                        var emptyDrillDownKey = new ItemCollection<DrillDownKey>();
                        // In cross-join mode the table's ungrouped rows, or a single row built
                        // from its totals, are used. Since these carry no drill-down columns,
                        // CreateComparer matches them with every row.
                        if (crossJoin && (tableInfo.Item2.PartialRows.ContainsKey(emptyDrillDownKey) || tableInfo.Item2.TotalCells.Any()))
                        {
                            rows = tableInfo.Item2.PartialRows.ContainsKey(emptyDrillDownKey)
                                ? tableInfo.Item2.PartialRows[emptyDrillDownKey]
                                : new ItemCollection<ResultRow> { new ResultRow(null, tableInfo.Item2.TotalCells) };
                        }
                        else
                        {
                            // Otherwise a single placeholder row of null drill-downs and empty
                            // cells keeps this table's series width in the joined rows.
                            int emptyDrillDownsCount = partialRow.Key != null ? partialRow.Key.Count : 0;
                            var emptyDrillDowns = Enumerable.Repeat(new ResultDrillDown(null), emptyDrillDownsCount);
                            var emptyCells = Enumerable.Repeat(ResultCell.Empty, tableInfo.Item1.Serieses.Count);

                            rows = new ItemCollection<ResultRow>
                            {
                                new ResultRow(emptyDrillDowns, emptyCells)
                            };
                        }
                    }

                    var pt = new PartialRows
                    {
                        Parameters = tableInfo.Item1,
                        DrillDowns = partialRow.Key ?? new ItemCollection<DrillDownKey>(),
                        Rows = rows
                    };
                    pppp.Add(pt);
                }

                // The level is labelled with the requested prefix, not with any single table's own
                // partial key.
                var p = new Partial
                {
                    DrillDowns = keys.Take(i).ToItemCollection(),
                    Items = pppp
                };
                result.Add(p);
            }

            return result;
        }

        private static object Coalesce(ItemCollection<object> values, ICollection<int> indexes)
        {
            // Returns the first non-null value at the given indexes, or null when all are null or
            // the list is empty.
            return indexes.Select(idx => values[idx]).FirstOrDefault(value => value != null);
        }

        private static JoinConditionPlan<RowSetsPartRow<ObjectQueryParameters, IQueryColumn>> CreateComparer(RowSetsPart<ObjectQueryParameters, IQueryColumn> left, RowSetsPart<ObjectQueryParameters, IQueryColumn> right)
        {
            if (left == null)
            {
                throw new ArgumentNullException("left");
            }

            if (right == null)
            {
                throw new ArgumentNullException("right");
            }

            var comparers = new List<IEqualityComparer<RowSetsPartRow<ObjectQueryParameters, IQueryColumn>>>();

            // The right part is always freshly created from one table, so it has exactly one
            // source.
            KeyValuePair<ObjectQueryParameters, ReadOnlyDictionary<IQueryColumn, int>> pair = right.Links.Single();
            // Builds one equality condition for each right drill-down whose key also appears on
            // the left; keys the left lacks are skipped.
            foreach (QueryDrillDown drillDown in pair.Key.DrillDowns)
            {
                DrillDownKey key = drillDown.Key;

                List<int> coalesce = CoalesceIdxs(left, key);
                if (coalesce.Count == 0)
                {
                    continue;
                }

                int rightIdx = right.Links[pair.Key][drillDown];
                IEqualityComparer dimensionComparer = DimensionComparers.EqualityComparer;

                var comparer = Comparers.Create<RowSetsPartRow<ObjectQueryParameters, IQueryColumn>>((f, s) =>
                {
                    // Rows may arrive in either argument order, so the row that has the right
                    // source is identified first.
                    var rightRow = f.HasSource(pair.Key) ? f : s;
                    var leftRow = f.HasSource(pair.Key) ? s : f;

                    object rightValue = rightRow.GetField(rightIdx);
                    // A pair matches when any left column for this key equals the right value, so
                    // a value already coalesced from any earlier table can match.
                    return coalesce.Any(idx => dimensionComparer.Equals(leftRow.GetField(idx), rightValue));
                }, row =>
                {
                    // Right rows hash their own column. Left rows hash the first non-null left
                    // value, which is the same value Coalesce would read for this dimension.
                    object value = row.HasSource(pair.Key)
                        ? row.GetField(rightIdx)
                        : coalesce.Select(row.GetField).FirstOrDefault(item => !dimensionComparer.Equals(item, null));
                    return dimensionComparer.GetHashCode(value);
                });

                comparers.Add(comparer);
            }

            // With no shared drill-down key, every pair matches and the full join produces the
            // cross product of both sides.
            if (comparers.Count == 0)
            {
                return new JoinConditionPlan<RowSetsPartRow<ObjectQueryParameters, IQueryColumn>>((f, s) => true, null, null);
            }

            Func<RowSetsPartRow<ObjectQueryParameters, IQueryColumn>, RowSetsPartRow<ObjectQueryParameters, IQueryColumn>, bool> comparerFunc =
                (f, s) => comparers.All(item => item.Equals(f, s));
            Func<RowSetsPartRow<ObjectQueryParameters, IQueryColumn>, int?> rightFunc =
                item => comparers.Aggregate(1, (s, c) => s ^ c.GetHashCode(item));
            return new JoinConditionPlan<RowSetsPartRow<ObjectQueryParameters, IQueryColumn>>(comparerFunc, rightFunc, rightFunc);
        }

        /// <summary>
        /// One join level: the drill-down prefix together with one PartialRows per joined table,
        /// kept in input order.
        /// </summary>
        private sealed class Partial
        {
            public ItemCollection<DrillDownKey> DrillDowns { get; set; }
            public IList<PartialRows> Items { get; set; }
        }

        /// <summary>
        /// Rows chosen from one table for a level, the drill-down keys those rows are grouped by,
        /// and the query that produced them.
        /// </summary>
        private sealed class PartialRows
        {
            public ItemCollection<DrillDownKey> DrillDowns { get; set; }
            public ObjectQueryParameters Parameters { get; set; }
            public ItemCollection<ResultRow> Rows { get; set; }
        }
    }
}
