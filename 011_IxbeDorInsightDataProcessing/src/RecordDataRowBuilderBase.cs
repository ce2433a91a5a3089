/*
 * Turns reader result rows into typed TRow objects, leaving the filling of each cell to subclasses
 * through three abstract callbacks. On first use, the builder splits the visible drill-downs and
 * aggregations into per-level column sets. It builds one row mapper per set and keys each mapper
 * by how many drill-downs its set holds. Each incoming row is routed by its own drill-down count
 * to the matching mapper, which creates a new TRow and runs that set's cell actions. Cells are
 * laid out either in sequence or by each column's Index, depending on whether the parameters carry
 * column indexes.
 */
namespace IxbeDor.Insight.DataProcessing
{
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.Linq;

    using IxbeDor.Insight.Common;

    public abstract class RecordDataRowBuilderBase<TRow> where TRow : class, new()
    {
        // Functions for processing row data
        private readonly Lazy<Func<ResultRow, ResultTable, TRow>> Mapper;

        protected RecordDataRowBuilderBase(ReaderParameters parameters)
        {
            if (parameters is null)
                throw new ArgumentNullException(nameof(parameters));

            this.Parameters = parameters;

            // Keeps only the first drill-down of each distinct level, in ascending level order, so
            // drill-down levels 0,0,1 give two keys.
            var levels = parameters.DrillDowns.GroupBy(item => item.Level).OrderBy(group => group.Key).Select(group => group.First());
            this.LevelDrillDowns = levels.Select(Pair.Create).ToDictionary().AsReadOnly();

            // The mapping plan is built lazily, so GetMapper and the abstract overrides run once,
            // on the first GetRows or GetRow call, after the subclass is fully constructed.
            this.Mapper = new Lazy<Func<ResultRow, ResultTable, TRow>>(() => this.GetMapper(parameters));
        }

        /// <summary>
        /// Gets the reader's parameters.
        /// </summary>
        public ReaderParameters Parameters { get; private set; }

        protected ReadOnlyDictionary<ColumnDrillDown, int> LevelDrillDowns { get; }

        /// <summary>
        /// Get rows.
        /// </summary>
        /// <param name="readerResult">Result of the reader.</param>
        /// <returns>The grid rows.</returns>
        public List<TRow> GetRows(ResultTable readerResult)
        {
            if (readerResult is null)
                throw new ArgumentNullException(nameof(readerResult));
            // Every row uses the same mapper. A row whose drill-down count matches no level yields
            // a null entry in the list.
            return readerResult.Rows.Select(item => this.Mapper.Value(item, readerResult)).ToList();
        }

        /// <summary>
        /// Get row.
        /// </summary>
        public TRow GetRow(ResultRow row, ResultTable table)
        {
            if (row is null)
                throw new ArgumentNullException(nameof(row));
            if (table is null)
                throw new ArgumentNullException(nameof(table));
            return this.Mapper.Value(row, table);
        }

        private Func<ResultRow, ResultTable, TRow> GetMapper(ReaderParameters parameters)
        {
            if (parameters is null)
                throw new ArgumentNullException(nameof(parameters));

            // Counts the cell slots used in index mode: the visible drill-downs plus the visible
            // aggregations, taken across all levels.
            int length = parameters.DrillDowns.Cast<ReaderColumn>().Concat(parameters.Results).Count(item => item.Visible);

            var levels = GetLevels(parameters);
            var byIndex = parameters.HasColumnIndex();

            var euqalityComparer = Comparers.Create<KeyValuePair<int, Func<ResultRow, ResultTable, TRow>>, int>(kv => kv.Key);
            // Keys each level's mapper by its drill-down count. Distinct on the key keeps the
            // first mapper when two sets share a count; with no visible drill-downs, the first set
            // and the trailing empty set both have count 0.
            var mappers = levels.Select(lvl => new { lvl, ddCount = lvl.Item1?.Count ?? 0 }).Select(a => new { a, mapper = this.GetLevelMapper(a.lvl.Item1, a.lvl.Item2, length, byIndex) }).Select(a => Pair.Create(a.a.ddCount, a.mapper)).Distinct(euqalityComparer).ToDictionary();

            return (result, table) =>
            {
                // Routes by the row's own drill-down count, so a row carrying three drill-downs
                // uses the mapper built for the set with three.
                var mapper = mappers.GetValueOrDefault(result.DrillDowns.Count);
                // When no mapper matches the count, null is returned, because TRow is a reference
                // type.
                if (mapper is null)
                    return default;

                return mapper(result, table);
            };
        }

        private Action<ResultRow, ResultTable, TRow>[] GetSequentialCellsMappers(ICollection<ColumnScopeDrillDown> drillDowns, ICollection<ColumnAggregation> series)
        {
            if (drillDowns is null)
                throw new ArgumentNullException(nameof(drillDowns));
            if (series is null)
                throw new ArgumentNullException(nameof(series));

            var cells = new Action<ResultRow, ResultTable, TRow>[drillDowns.Count + series.Count];
            int count = 0;

            if (drillDowns.Count > 0)
            {
                // Only drill-downs of the deepest level become cells. Their order follows the
                // level list, and each one reads result.DrillDowns at its position in the full list.
                int level = drillDowns.Last().Level;
                var levelDrillDowns = drillDowns.Where(item => item.Level == level).ToList();
                // For drill-down levels 0,1,1 this gives level 1, two cells and offset 1, which
                // read result.DrillDowns[1] and result.DrillDowns[2].
                int offset = drillDowns.Count - levelDrillDowns.Count;
                for (int i = 0; i < levelDrillDowns.Count; i++)
                {
                    // Copies the loop variable so that each lambda keeps its own position.
                    int curIdx = i;
                    cells[count++] = (result, table, curRow) => this.AddDrillDownCell(levelDrillDowns[curIdx], result.DrillDowns[offset + curIdx], curRow);
                }
            }

            for (int i = 0; i < series.Count; i++)
            {
                int curIdx = i;
                // Aggregation i reads result.Values[i], so the values must follow the order of
                // this level's aggregation list.
                cells[count++] = (result, table, curRow) => this.AddResultCell(result.Values[curIdx], result, table, curIdx, curRow);
            }

            // Trims the slots that were reserved for drill-downs of shallower levels but left
            // unused.
            Array.Resize(ref cells, count);
            return cells;
        }
        private Action<ResultRow, ResultTable, TRow>[] GetIndexCellsMappers(IList<ColumnScopeDrillDown> drilldowns, IList<ColumnAggregation> serieses, int count)
        {
            if (drilldowns is null)
                throw new ArgumentNullException(nameof(drilldowns));
            if (serieses is null)
                throw new ArgumentNullException(nameof(serieses));

            var cells = new Action<ResultRow, ResultTable, TRow>[count];
            // Only drill-downs of the deepest level fill slots. The value -1 is used when the list
            // is empty.
            var lvl = drilldowns.Count == 0 ? -1 : drilldowns.Last().Level;
            for (int i = 0; i < count; i++)
            {
                // A drill-down that claims slot i takes precedence over an aggregation with the
                // same Index.
                var drilldown = drilldowns.FirstOrDefault(dd => dd.Index == i && dd.Level == lvl);
                if (drilldown != null)
                {
                    // The cell reads result.DrillDowns at the drill-down's position in the level
                    // list, not at its Index.
                    var idx = drilldowns.IndexOf(drilldown);
                    cells[i] = (result, table, curRow) => this.AddDrillDownCell(drilldown, result.DrillDowns[idx], curRow);
                }
                else
                {
                    // Finds the first aggregation whose Index is i and pairs it with its position
                    // in the list, which is the position read from result.Values.
                    var series = Enumerable.Range(0, serieses.Count).Where(index => serieses[index].Index == i).Select(index => Tuple.Create(serieses[index], index)).FirstOrDefault();
                    if (series != null)
                        cells[i] = (result, table, curRow) => this.AddResultCell(result.Values[series.Item2], result, table, series.Item2, curRow);
                    else
                        cells[i] = (result, table, curRow) => this.AddFakeCell(curRow);
                }
            }

            return cells;
        }

        private Func<ResultRow, ResultTable, TRow> GetLevelMapper(IList<ColumnScopeDrillDown> drilldowns, IList<ColumnAggregation> series, int count, bool byIndex)
        {
            if (drilldowns is null)
                throw new ArgumentNullException(nameof(drilldowns));
            if (series is null)
                throw new ArgumentNullException(nameof(series));

            var cellAccess = byIndex ? GetIndexCellsMappers(drilldowns, series, count) : GetSequentialCellsMappers(drilldowns, series);

            return (result, table) =>
            {
                TRow rowData = new TRow();
                // A row with neither values nor drill-downs comes back as a blank TRow with no
                // cells added.
                if ((result.Values.Any() || result.DrillDowns.Any()))
                {
                    cellAccess.ForEach(item => item(result, table, rowData));
                }

                return rowData;
            };
        }

        /// <summary>
        /// Subclass hooks, called once per cell in slot order on the same TRow instance.
        /// AddResultCell also receives the cell's position within the level's aggregation list.
        /// </summary>
        protected abstract void AddDrillDownCell(ColumnScopeDrillDown column, ResultDrillDown drillDown, TRow row);
        protected abstract void AddResultCell(ResultCell resultValue, ResultRow resultRow, ResultTable table, int columnIndex, TRow row);
        protected abstract void AddFakeCell(TRow row);

        #region Static Methods
        private static IList<Tuple<IList<ColumnScopeDrillDown>, IList<ColumnAggregation>>> GetLevels(ReaderParameters parameters)
        {
            if (parameters is null)
                throw new ArgumentNullException(nameof(parameters));

            // Sorting by level places each level's drill-downs after all shallower ones. The
            // prefix loop below and the Last() calls in the cell builders rely on this order.
            var drilldowns = parameters.DrillDowns.Where(item => item.Visible).Cast<ColumnScopeDrillDown>().OrderBy(item => item.Level).ToList();
            var aggregations = parameters.Results.Where(item => item.Visible).ToList();

            List<Tuple<IList<ColumnScopeDrillDown>, IList<ColumnAggregation>>> result = new List<Tuple<IList<ColumnScopeDrillDown>, IList<ColumnAggregation>>>();
            Action<IList<ColumnScopeDrillDown>, IList<ColumnAggregation>> addFn = (dd, sr) => result.Add(Tuple.Create(dd, sr));

            if (drilldowns.Count == 0)
            {
                addFn(drilldowns, aggregations);
            }
            else if (drilldowns[0].Level == drilldowns[drilldowns.Count - 1].Level)
            {
                addFn(drilldowns, aggregations);
            }
            else
            {
                for (var start = 0; start < drilldowns.Count;)
                {
                    var lvl = drilldowns[start].Level;

                    List<ColumnScopeDrillDown> dd = new List<ColumnScopeDrillDown>();
                    // Because the list is sorted, this takes the prefix of drill-downs up to lvl.
                    // For levels 0,0,1 the first pass takes two drill-downs and the second takes
                    // three.
                    for (int i = 0; i < drilldowns.Count && drilldowns[i].Level <= lvl; i++)
                        dd.Add(drilldowns[i]);

                    // Aggregations are included from their own level downward, so deeper sets hold
                    // more of them.
                    var sr = aggregations.Where(s => s.Level <= lvl).ToList();

                    addFn(dd, sr);
                    // Jumps to the first drill-down of the next level, and the loop ends once the
                    // whole list has been taken.
                    start = dd.Count;
                }
            }

            // Always adds a set with no drill-downs and all visible aggregations, which serves
            // rows that carry no drill-down values.
            addFn(new ColumnScopeDrillDown[] { }, aggregations);

            return result;
        }
        #endregion
    }

}
