/*
 * Merges several partial query results into one ResultTable. Each input table holds some of the
 * requested series, and its value columns are scattered into the final series positions through
 * ResultSeriesMapping entries: ParametersIndex picks the input and SeriesIndex picks the column
 * inside it. JoinLevels and the public Join both end in the private Join, which splits each input
 * into runs of equal drill-down depth, groups the runs by drill-down key, and merges each group
 * either by drill-down values or by row position. Results of translation-table queries are kept
 * apart and written into series cells afterwards. ApplyTranslations is a separate later pass on a
 * joined table: it first pads partial rows with missing dimension values, then replaces drill-down
 * and series values with their translations.
 */
namespace Ixbedor.Insight.Node
{
    #region using
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.Linq;
    using IxbeDor.Insight.Common;
    using IxbeDor.Insight.Common.TypeUtils;
    using IxbeDor.Insight.DataDefs;
    using IxbeDor.Insight.DataProcessing;
    #endregion

    /// <summary>
    /// Holds only the query parameters, which no method reassigns; the series count, drill-downs,
    /// totals mode and show-all setting in them drive every join and translation step.
    /// </summary>
    public sealed class ResultTablePartsJoiner
    {
        /// <summary>
        /// Every method reads Parameters, so a null argument is rejected here rather than on first
        /// use.
        /// </summary>
        public ResultTablePartsJoiner(ObjectQueryParameters parameters)
        {
            if (parameters == null)
            {
                throw new ArgumentNullException(nameof(parameters));
            }

            Parameters = parameters;
        }

        /// <summary>
        /// Its series count sets the width of every row built by JoinPart, and its drill-down list
        /// is indexed by the positions used in the translation passes.
        /// </summary>
        ObjectQueryParameters Parameters { get; }

        /// <summary>
        /// Join results by aggregation levels.
        /// </summary>
        /// <param name="parts">Parts with related aggregation <see cref="AggregateLevelsBuilder.Level"/>.</param>
        public ResultTable JoinLevels(IEnumerable<KeyValuePair<AggregateLevelsBuilder.Level, ICollection<ResultRow>>> parts)
        {
            if (parts == null)
            {
                throw new ArgumentNullException(nameof(parts));
            }

            // Parts are grouped by their drill-down key lists, so parts computed separately for
            // the same aggregation level are merged into one block of the result.
            var levels = parts.GroupBy(item => (ICollection<DrillDownKey>)item.Key.DrillDowns, item => item, DrillDownKeysComparer);
            var result = new ResultTable();
            foreach (var level in levels)
            {
                // create table parts and map serieses to them
                var tables = new List<Tuple<ICollection<DrillDownKey>, ResultTable, int>>();
                // Slot s receives the table index and the column inside that table for series s.
                // For example, if the second part of this level lists SeriesIndexes [4, 1], series
                // 4 maps to column 0 and series 1 to column 1 of table 1. Series that no part of
                // the level lists keep the array's default entry.
                var mapping = new ResultSeriesMapping[Parameters.Serieses.Count];
                int tableIndex = 0;
                foreach (var part in level)
                {
                    // Every table in the level carries the level's key, and its position in this
                    // list is the number the mapping entries refer to.
                    tables.Add(Tuple.Create(level.Key, new ResultTable(part.Value), tableIndex));
                    for (int idx = 0; idx < part.Key.SeriesIndexes.Count; idx++)
                    {
                        var seriesIndex = part.Key.SeriesIndexes[idx];
                        mapping[seriesIndex] = new ResultSeriesMapping(tableIndex, idx);
                    }

                    tableIndex++;
                }

                // If any part of the level is flagged ToRecords, the whole level is joined by row
                // position instead of by drill-down values.
                var byOrder = level.Any(item => item.Key.ToRecords);
                var joined = Join(tables, mapping, byOrder);
                // The level without drill-downs holds the grand totals: when totals are requested
                // and the join produced rows, its first joined row becomes the result's total
                // cells instead of a partial-row block, and any further rows of that level are not
                // used.
                if (level.Key.Count == 0 && Parameters.CalculateTotalsMode.HasFlag(CalculateTotalsMode.Totals) && joined.HasRows())
                {
                    result.TotalCells.AddRange(joined.GetRows().First().Values);
                }
                else
                {
                    // An empty-key level also lands here when totals are off or nothing was
                    // joined, and is then stored as a block under the empty key.
                    result.PartialRows.Add(level.Key.ToItemCollection(), joined.GetRows().ToItemCollection());
                }
            }

            return result;
        }

        /// <summary>
        /// The results are numbered by their order in the input sequence, and that number is what
        /// each mapping entry's ParametersIndex refers to.
        /// </summary>
        public ResultTable Join(IEnumerable<Tuple<ObjectQueryParameters, ResultTable>> results, IReadOnlyList<ResultSeriesMapping> mapping)
        {
            if (results == null)
            {
                throw new ArgumentNullException(nameof(results));
            }
            if (mapping == null)
            {
                throw new ArgumentNullException(nameof(mapping));
            }

            // translate request only contains totals
            if (Parameters.IsTranslationTable())
            {
                // When the query itself is a translation-table query there is nothing to join;
                // Single requires exactly one result and throws otherwise.
                return results.Single().Item2;
            }
            List<Tuple<ObjectQueryParameters, ResultTable, int>> translations = new List<Tuple<ObjectQueryParameters, ResultTable, int>>();
            List<Tuple<ICollection<DrillDownKey>, ResultTable, int>> values = new List<Tuple<ICollection<DrillDownKey>, ResultTable, int>>();
            // Starts at -1 and is incremented first in the loop, so each item gets its position in
            // the input sequence, counted across both lists, matching the numbering used by the
            // mapping.
            int resultIdx = -1;

            foreach (var item in results)
            {
                resultIdx++;

                var info = item.Item1;
                // Translation-table results are lookup rows, not values keyed by this query's
                // drill-downs, so they are not joined but written into series cells after the
                // join.
                if (info.IsTranslationTable())
                {
                    translations.Add(Tuple.Create(item.Item1, item.Item2, resultIdx));
                    continue;
                }

                // Each value result is keyed by the drill-down keys of its own sub-query
                // parameters.
                values.Add(Tuple.Create((ICollection<DrillDownKey>)info.DrillDowns.Keys(), item.Item2, resultIdx));
            }

            // get joined table
            ResultTable result = Join(values, mapping);

            // if no translation columns, just use result
            if (translations.Any())
            {
                // insert translations
                this.InsertTranslationSeries(result, translations, mapping);
            }

            return result;
        }

        /// <summary>
        /// Post-processes an already joined table in place. Missing show-all dimension values are
        /// added first, then drill-down values and series values are replaced by their
        /// translations. A null translations argument gives an empty lookup, so only a drill-down's
        /// own TranslationValues can still apply.
        /// </summary>
        public void ApplyTranslations(ResultTable result, Project project, IEnumerable<Tuple<ObjectQueryParameters, ResultTable>> translations)
        {
            if (result == null)
            {
                throw new ArgumentNullException(nameof(result));
            }
            if (project == null)
            {
                throw new ArgumentNullException(nameof(project));
            }

            // Each translation table becomes a lookup from item id, the value of its first column,
            // to the cells of its row; TranslationsById does not read the third tuple item, so 0
            // is passed.
            IDictionary<ObjectId, IDictionary<object, ItemCollection<TranslationCell>>> translationById = translations == null ?
                Sequence.EmptyReadOnlyDictionary<ObjectId, IDictionary<object, ItemCollection<TranslationCell>>>() :
                TranslationsById(translations.Select(item => Tuple.Create(item.Item1, item.Item2, 0)));

            // Runs before the translation loops because it can add rows, and those rows need
            // translated drill-down names too.
            ApplyShowAllDimensionValues(project, result, translationById);

            // Returns the translation held by the first cell of the lookup row, which is the cell
            // the row's key came from. A null value, a value missing from the lookup or an empty
            // row gives null. For example, a row whose first cell has value 5 and translation
            // "Five" turns 5 into "Five".
            Func<IDictionary<object, ItemCollection<TranslationCell>>, object, object> translationValue = (translation, current) =>
            {
                if (current == null)
                {
                    return null;
                }
                var items = translation.GetValueOrDefault(current);
                if (items == null || items.Count <= 0)
                {
                    return null;
                }
                return items[0].Value;
            };

            // apply translation values to existing drill downs
            for (int drillDownIndex = 0; drillDownIndex < Parameters.DrillDowns.Count; drillDownIndex++)
            {
                var drillDown = Parameters.DrillDowns[drillDownIndex];
                // A translation table named by the drill-down and present in the lookup takes
                // precedence; the drill-down's own TranslationValues are used only when no such
                // table was returned.
                IDictionary<object, ItemCollection<TranslationCell>> translation;
                // use translation table from query
                if (drillDown.Translation != null && translationById.TryGetValue(drillDown.Translation.Value.ObjectId, out translation))
                {
                    Func<object, object> getValue = (object current) => translationValue(translation, current);
                    this.ApplyTranslationToDrillDown(result, drillDownIndex, getValue);
                    continue;
                }
                // use translation values from result
                if (drillDown.TranslationValues.Any())
                {
                    // When this lookup yields null for a value, ApplyTranslationToDrillDown leaves
                    // that drill-down unchanged.
                    Func<object, object> getValue = current => drillDown.TranslationValues.GetValueOrDefault(current);
                    this.ApplyTranslationToDrillDown(result, drillDownIndex, getValue);
                }
            }

            // apply translation values to existing serieses
            for (int seriesIndex = 0; seriesIndex < Parameters.Serieses.Count; seriesIndex++)
            {
                var querySeries = Parameters.Serieses[seriesIndex];
                // Every row is visited, and the cell read is the one at the series' position in
                // Parameters.Serieses, so joined rows must be laid out in query series order; each
                // cell is rebuilt from its own value and the translation found for it, or null
                // when none is found.
                if (querySeries.Translation != null)
                {
                    IDictionary<object, ItemCollection<TranslationCell>> translation;
                    if (translationById.TryGetValue(querySeries.Translation.Value.ObjectId, out translation))
                    {
                        foreach (var row in result.GetRows())
                        {
                            var primary = row.Values[seriesIndex];
                            object translatedValue = translationValue(translation, primary.Value);
                            row.Values[seriesIndex] = new ResultCell(primary.Value, translatedValue);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Add to result missing dimension values.
        /// </summary>
        private void ApplyShowAllDimensionValues(Project project, ResultTable result, IDictionary<ObjectId, IDictionary<object, ItemCollection<TranslationCell>>> translations)
        {
            if (project == null)
            {
                throw new ArgumentNullException(nameof(project));
            }
            if (result == null)
            {
                throw new ArgumentNullException(nameof(result));
            }
            if (translations == null)
            {
                throw new ArgumentNullException(nameof(translations));
            }

            // Rebuilds each partial-row block so that it holds rows for every combination of
            // dimension ids produced by GetAllDimensionsValues; nothing is done unless at least
            // one drill-down shows all its values.
            if (!Parameters.DrillDowns.Any(item => this.ShowAllValues(item, project)))
            {
                return;
            }
            // Id combinations and row keys are compared element by element with the dimension
            // equality comparer, the same comparer used for translation keys.
            var comparer = Comparers.Collection<object>(DimensionComparers.GetEqualityComparer<object>());
            // Drilldown Key to Indexes, and ids collections to join
            var parts = this.GetAllDimensionsValues(project, result, translations);
            foreach (var part in parts)
            {
                var drillDowns = part.Item1;
                var indexes = part.Item2;
                var ids = part.Item3;

                // The indexer can rely on the block existing, because GetAllDimensionsValues reads
                // its keys from PartialRows.
                ItemCollection<ResultRow> rows = result.PartialRows[drillDowns];

                // An existing row's key is its drill-down values at the crossed positions, in the
                // same order as the ids inside each combination.
                Func<ResultRow, ICollection<object>> rowKey = row => indexes.Select(idx => row.DrillDowns[idx].Value).ToList();

                // GroupJoin pairs every id combination with its matching rows; this selector
                // returns those rows, or one row with empty cells built from the ids when there
                // are none.
                var resultSelector = CreateResultSelector(drillDowns, indexes, Parameters.Serieses.Count);

                // using cross product
                var joinedRows = ids.GroupJoin(rows, item => (ICollection<object>)item, rowKey, resultSelector, comparer)
                                    .SelectMany(item => item);

                // The new block follows the order of the id combinations, and existing rows whose
                // key matches no combination are not carried over.
                var newPartialRows = joinedRows.ToItemCollection();

                result.PartialRows[drillDowns] = newPartialRows;
            }
        }

        /// <summary>
        /// Creates the most detailed table.
        /// </summary>
        private IEnumerable<Tuple<ItemCollection<DrillDownKey>, ICollection<int>, IList<ItemCollection<object>>>> GetAllDimensionsValues(Project project, ResultTable result, IDictionary<ObjectId, IDictionary<object, ItemCollection<TranslationCell>>> translations)
        {
            if (project == null)
            {
                throw new ArgumentNullException(nameof(project));
            }
            if (result == null)
            {
                throw new ArgumentNullException(nameof(result));
            }
            if (translations == null)
            {
                throw new ArgumentNullException(nameof(translations));
            }

            // Walks the partial-row keys from shortest to longest and extends one running cross
            // product of ids with the positions each key adds, up to crossIndex. For keys [A] and
            // [A,B] with A ids a1, a2 and B ids b1, b2, [A] yields indexes [0] with a1 and a2, and
            // [A,B] yields indexes [0,1] with a1b1, a1b2, a2b1, a2b2.
            var keys = result.PartialRows.Keys;
            // First added index in drilldown key
            var indexes = new List<int>();
            // Start index for drilldown key
            int start = 0;
            // Ids
            var ids = new List<ItemCollection<object>>();
            // There is join
            var hasJoin = false;

            // last ShowAllValues drillDown in ObjectQueryParameters drilldowns
            var lastDrillDown = Parameters.DrillDowns.LastOrDefault(item => this.ShowAllValues(item, project));

            // Positions after the last show-all drill-down are never crossed. With drill-downs
            // [A,B] and only A showing all values, crossIndex is 0, so the [A,B] block is yielded
            // crossed on A alone and its B values come only from existing rows.
            int crossIndex = lastDrillDown != null ? Parameters.DrillDowns.IndexOf(lastDrillDown) : Parameters.DrillDowns.Count - 1;

            // A key of the same length as one already handled adds no positions, because start
            // already equals its count; it is yielded with the running indexes and ids unchanged.
            foreach (var drillDownKey in keys.OrderBy(item => item.Count))
            {
                var idx = start;
                while (idx < drillDownKey.Count && idx <= crossIndex)
                {
                    var key = drillDownKey[idx];
                    var drillDown = Parameters.DrillDowns[key];
                    var comparer = DimensionComparers.GetEqualityComparer<object>();
                    var partialRows = result.PartialRows[drillDownKey];
                    // A show-all drill-down with a returned translation table contributes every id
                    // of that table; other positions contribute only the distinct values already
                    // in this block. ShowAllValues is checked first, so Translation.Value is read
                    // only when a translation is set.
                    ICollection<object> translationIds = ShowAllValues(drillDown, project) && translations.ContainsKey(drillDown.Translation.Value.ObjectId) ?
                            translations[drillDown.Translation.Value.ObjectId].Keys :
                            partialRows.Select(row => row.DrillDowns[idx].Value).Distinct(comparer).ToList();

                    ids = JoinIds(ids, translationIds);
                    indexes.Add(idx);
                    hasJoin = true;
                    idx++;
                }

                // The next, longer key continues from the first position this key does not have.
                start = drillDownKey.Count;

                // if no joins, just continue
                if (!hasJoin)
                {
                    continue;
                }

                // The same indexes list is yielded each time and keeps growing, so the caller must
                // finish with a tuple before advancing; ApplyShowAllDimensionValues does this by
                // materializing each block inside its loop.
                yield return Tuple.Create(drillDownKey, (ICollection<int>)indexes, (IList<ItemCollection<object>>)ids);
            }
        }

        /// <summary>
        /// True only for a drill-down with a translation table when either the query asks for all
        /// dimension values or that table is marked ShowAllValues, and the drill-down is not the
        /// one the query filters on.
        /// </summary>
        private bool ShowAllValues(QueryDrillDown drillDown, Project project)
        {
            if (drillDown == null)
            {
                throw new ArgumentNullException(nameof(drillDown));
            }
            if (project == null)
            {
                throw new ArgumentNullException(nameof(project));
            }

            if (!drillDown.Translation.HasValue)
            {
                return false;
            }

            var translationTable = project.TranslationTables[drillDown.Translation.Value.ObjectId];
            return
                (Parameters.ShowAllDimensionValues == ShowAllDimensionValues.Yes || translationTable.ShowAllValues) &&
                (Parameters.DrillDownFilter == null || Parameters.DrillDownFilter.DrillDown.Key != drillDown.Key);
        }

        /// <summary>
        /// Used to key JoinPart rows by their drill-down values and to group parts by their
        /// drill-down key lists.
        /// </summary>
        private static readonly IEqualityComparer<ICollection<ResultDrillDown>> ResultDrillDownComparer = Comparers.Collection<ResultDrillDown>();
        private static readonly IEqualityComparer<ICollection<DrillDownKey>> DrillDownKeysComparer = Comparers.Collection<DrillDownKey>();

        /// <summary>
        /// Splits every non-empty input into ResultParts of one drill-down depth each and groups
        /// parts from all inputs by their key lists, so each group holds one level as produced by
        /// different inputs.
        /// </summary>
        private static IList<IGrouping<ICollection<DrillDownKey>, ResultPart>> GetPartGroups(IEnumerable<Tuple<ICollection<DrillDownKey>, ResultTable, int>> results, IReadOnlyList<ResultSeriesMapping> mapping)
        {
            if (results == null)
            {
                throw new ArgumentNullException(nameof(results));
            }
            if (mapping == null)
            {
                throw new ArgumentNullException(nameof(mapping));
            }

            List<ResultPart> parts = new List<ResultPart>();
            foreach (var result in results)
            {
                // Null inputs and inputs without rows add no parts, so they contribute neither
                // rows nor totals.
                if (result.Item2 == null || !result.Item2.HasRows())
                {
                    continue;
                }

                // Destination columns for this input: the mapping positions whose entry points at
                // it, ordered by the column inside the input. For mapping [(0,0), (1,0), (0,1)]
                // written as (ParametersIndex, SeriesIndex), input 0 gets [0, 2] and input 1 gets
                // [1].
                var translations = Enumerable
                                        .Range(0, mapping.Count)
                                        .Select(mappingIndex => new { mapping = mappingIndex, item = mapping[mappingIndex] })
                                        .Where(a => a.item.ParametersIndex == result.Item3)
                                        .OrderBy(a => a.item.SeriesIndex).Select(a => a.mapping)
                                        .ToList();

                // divide into parts subtotals and actual
                var partsItem = DevideSubTotals(result.Item1, translations, result.Item2);
                parts.AddRange(partsItem);
            }

            return parts.GroupBy(item => (ICollection<DrillDownKey>)item.DrillDowns, item => item, DrillDownKeysComparer).ToList();
        }

        /// <summary>
        /// Joins by row position: row i takes its drill-downs from row i of the first part and its
        /// values from row i of every part, so all parts must share row count and row order, and
        /// the other parts' drill-downs are ignored.
        /// </summary>
        private static ResultTable JoinByOrder(IList<ResultPart> parts, bool joinTotal)
        {
            if (parts == null)
            {
                throw new ArgumentNullException(nameof(parts));
            }
            if (parts.Count == 0)
            {
                throw new ArgumentOutOfRangeException(nameof(parts), "parts count should be greater than 0");
            }
            if (!parts.AllEqual(item => item.ResultTable.Rows.Count))
            {
                throw new ArgumentException("rows count isn't equal for all parts");
            }

            // Row width is one past the highest column any part writes, and unwritten columns stay
            // ResultCell.Empty; parts writing [0, 2] and [1] give a width of 3.
            var len = parts.Max(item => item.Indexes.Any() ? item.Indexes.Max() + 1 : 0);
            var rowsCount = parts[0].ResultTable.Rows.Count;
            var result = new ResultTable();
            var zero = Enumerable.Repeat<ResultCell>(ResultCell.Empty, len).ToList();
            for (int idx = 0; idx < rowsCount; idx++)
            {
                // zero.ToList() gives each row its own list, so filling one row's cells leaves the
                // others untouched.
                var row = new ResultRow(parts[0].ResultTable.Rows[idx].DrillDowns, zero.ToList(), false);
                foreach (var part in parts)
                {
                    var item = part.ResultTable.Rows[idx];
                    SetByIndex(row.Values, part.Indexes, item.Values);
                }

                result.Rows.Add(row);
            }

            // Each part's TotalCells must have as many cells as that part has indexes, as
            // SetByIndex requires.
            if (joinTotal)
            {
                // The total row has no drill-downs; only its cells are copied to the result.
                var total = new ResultRow(null, zero.ToList(), false);
                foreach (var part in parts)
                {
                    SetByIndex(total.Values, part.Indexes, part.ResultTable.TotalCells);
                }

                result.TotalCells.AddRange(total.Values);
            }

            return result;
        }

        /// <summary>
        /// Accumulates one drill-down level from several parts: rows with equal drill-down values
        /// share one output row, created with SeriesCount empty cells when first seen, and each
        /// part fills its own columns; a combination present in only some parts keeps empty cells
        /// in the other parts' columns.
        /// </summary>
        class JoinPart
        {
            public JoinPart(ObjectQueryParameters parameters, ICollection<DrillDownKey> keys)
            {
                if (parameters == null)
                {
                    throw new ArgumentNullException(nameof(parameters));
                }
                if (keys == null)
                {
                    throw new ArgumentNullException(nameof(keys));
                }

                this.SeriesCount = parameters.Serieses.Count;
                this.DrillDowns = keys.ToReadOnlyList();
                // A new row takes its drill-downs from the first incoming row that has those
                // values.
                this.RowFactory = drillDowns => new ResultRow(drillDowns, Enumerable.Repeat<ResultCell>(ResultCell.Empty, this.SeriesCount), false);
                Total = Enumerable.Repeat(ResultCell.Empty, this.SeriesCount).ToList();
            }

            int SeriesCount { get; }

            public ReadOnlyCollection<DrillDownKey> DrillDowns { get; }

            readonly IDictionary<ICollection<ResultDrillDown>, ResultRow> Rows = new Dictionary<ICollection<ResultDrillDown>, ResultRow>(ResultDrillDownComparer);

            readonly Func<ICollection<ResultDrillDown>, ResultRow> RowFactory;

            /// <summary>
            /// Has one cell per query series, like every row, so destination indexes must stay
            /// below the series count.
            /// </summary>
            readonly IList<ResultCell> Total;

            public IEnumerable<ResultRow> GetRows()
            {
                return this.Rows.Values;
            }

            public ItemCollection<ResultCell> GetTotal()
            {
                return this.Total.ToItemCollection();
            }

            public void Add(ResultRow resultRow, IList<int> indexes)
            {
                if (resultRow == null)
                {
                    throw new ArgumentNullException(nameof(resultRow));
                }
                // Later parts with the same drill-down values write into the same row, and a later
                // write to a column replaces an earlier one.
                var row = Rows.GetOrAdd(resultRow.DrillDowns, RowFactory);
                SetByIndex(row.Values, indexes, resultRow.Values);
            }

            public void AddTotal(IList<ResultCell> total, IList<int> indexes)
            {
                SetByIndex(Total, indexes, total);
            }
        }

        /// <summary>
        /// One block of rows at a single drill-down depth together with the joined columns its
        /// values go to; its table may not have partial rows, since joining reads only Rows and
        /// TotalCells.
        /// </summary>
        class ResultPart
        {
            public ResultPart(IEnumerable<DrillDownKey> drillDown, IList<int> indexes, ResultTable table)
            {
                if (table == null)
                {
                    throw new ArgumentNullException(nameof(table));
                }
                if (table.PartialRows.Any())
                {
                    throw new ArgumentException("table.PartialRows.Any()");
                }

                this.DrillDowns = drillDown.ToReadOnlyList();
                Indexes = indexes.ToReadOnlyList();
                ResultTable = table;
            }

            public ReadOnlyCollection<int> Indexes { get; }

            public ReadOnlyCollection<DrillDownKey> DrillDowns { get; }

            public ResultTable ResultTable { get; }
        }

        /// <summary>
        /// Divide result table into blocks by drilldown key. If drilldown key length is lower than max key length, then it is subtotal.
        /// </summary>
        static IEnumerable<ResultPart> DevideSubTotals(ICollection<DrillDownKey> drillDowns, IList<int> indexes, ResultTable source)
        {
            if (drillDowns == null)
            {
                throw new ArgumentNullException(nameof(drillDowns));
            }
            if (indexes == null)
            {
                throw new ArgumentNullException(nameof(indexes));
            }
            if (source == null)
            {
                throw new ArgumentNullException(nameof(source));
            }

            // Every part yielded below carries the source's total cells and column intervals; the
            // private Join decides which group's totals are kept.
            var totalCells = source.TotalCells;
            var columnIntervals = source.ColumnIntervals;
            // A table already split into partial-row blocks yields one part per block, keyed by
            // that block's own drill-down key.
            if (source.HasPartialRows)
            {
                foreach (var drillDownRowPair in source.PartialRows)
                {
                    var drillDown = drillDownRowPair.Key;
                    var partialRows = drillDownRowPair.Value;
                    var joinResult = new ResultTable(partialRows, totalCells, intervals: columnIntervals);

                    yield return new ResultPart(drillDown, indexes, joinResult);
                }

                yield break;
            }

            // With at most one drill-down there are no subtotal levels to separate, so the whole
            // table is one part.
            if (drillDowns.Count <= 1)
            {
                yield return new ResultPart(drillDowns, indexes, source);
                yield break;
            }

            // split to parts for values
            int? lastCount = null;
            // Rows are split into runs of equal drill-down count, which relies on the rows of one
            // level being consecutive. A finished run is keyed by the first lastCount drill-downs,
            // the last run by all of them; for [A,B] and row counts 1,1,2,2,2 the parts are [A]
            // with two rows and [A,B] with three.
            var part = new ItemCollection<ResultRow>();
            foreach (var row in source.Rows)
            {
                var curr = row.DrillDowns.Count;
                // lastCount is null only for the first row, which never closes a run.
                if (lastCount != curr && lastCount != null)
                {
                    // last table have total
                    var previousTable = new ResultTable(part, totalCells, intervals: columnIntervals);
                    part = new ItemCollection<ResultRow>();
                    // create interval [0,lastCount)

                    var previousDrillDowns = drillDowns.Take(lastCount.Value);

                    yield return new ResultPart(previousDrillDowns, indexes, previousTable);
                }

                lastCount = row.DrillDowns.Count;
                part.Add(row);
            }

            // The final run is keyed by the full drill-down list whatever its rows' drill-down
            // count.
            yield return new ResultPart(drillDowns, indexes, new ResultTable(part, totalCells, intervals: columnIntervals));
        }

        /// <summary>
        /// Scatters source cells: source[i] goes to destination[destinationIndexes[i]]. With
        /// indexes [0, 2] and source [x, y], destination becomes [x, unchanged, y]. Every index
        /// must lie within destination's bounds.
        /// </summary>
        static void SetByIndex(IList<ResultCell> destination, IList<int> destinationIndexes, IList<ResultCell> source)
        {
            if (destination == null)
            {
                throw new ArgumentNullException(nameof(destination));
            }
            if (destinationIndexes == null)
            {
                throw new ArgumentNullException(nameof(destinationIndexes));
            }
            if (source == null)
            {
                throw new ArgumentNullException(nameof(source));
            }
            if (source.Count != destinationIndexes.Count)
            {
                throw new ArgumentException("source.Count != destinationIndexes.Count");
            }

            for (int idx = 0; idx < destinationIndexes.Count; idx++)
            {
                var destinationIdx = destinationIndexes[idx];
                destination[destinationIdx] = source[idx];
            }
        }

        /// <summary>
        /// Get translation tables of result by ObjectId.
        /// </summary>
        static IDictionary<ObjectId, IDictionary<object, ItemCollection<TranslationCell>>> TranslationsById(IEnumerable<Tuple<ObjectQueryParameters, ResultTable, int>> translations)
        {
            if (translations == null)
            {
                throw new ArgumentNullException(nameof(translations));
            }

            // Builds, per translation-table query, a lookup from item id to that row's cells as
            // TranslationCells, the id being the value of the row's first cell. Inputs that are
            // null or have no rows are skipped, and two inputs with the same ObjectId make
            // Dictionary.Add throw.
            var translationById = new Dictionary<ObjectId, IDictionary<object, ItemCollection<TranslationCell>>>();
            foreach (var translation in translations)
            {
                if (translation.Item2 == null || !translation.Item2.HasRows())
                {
                    continue;
                }

                // cells to translation cells
                var convert = new Func<ItemCollection<ResultCell>, ItemCollection<TranslationCell>>(values => values.Select(item => new TranslationCell(item)).ToItemCollection());

                // Keys use the dimension equality comparer, so drill-down and series values are
                // matched with the same comparison as dimension values elsewhere.
                var cells = translation.Item2.GetRows()
                                          .Select(item => new { item, key = item.Values[0].Value })
                                          .Select(a => new { a, converted = convert(a.item.Values) })
                                          .Select(a => Pair.Create(a.a.key, a.converted))
                                          .ToDictionary(DimensionComparers.GetEqualityComparer<object>());

                var objectId = translation.Item1.ObjectId.Value;
                translationById.Add(objectId, cells);
            }

            return translationById;
        }
        /// <summary>
        /// Keeps a cell's value as ItemId and its translation as Value; the lookups in this class
        /// read only Value.
        /// </summary>
        class TranslationCell
        {
            public TranslationCell(IResultValue translationCell, ETypeKind? kind = null)
            {
                if (translationCell == null)
                {
                    throw new ArgumentNullException(nameof(translationCell));
                }

                this.ItemId = translationCell.Value;
                Value = translationCell.Translation;
                Kind = kind;
            }

            public ETypeKind? Kind { get; private set; }

            public object ItemId { get; private set; }

            public object Value { get; }
        }

        /// <summary>
        /// Add new drilldown names to result.
        /// </summary>
        /// <param name="getTranslationValue">Func which translate current drilldown value to new value.</param>
        private void ApplyTranslationToDrillDown(ResultTable result, int drillDownIndex, Func<object, object> getTranslationValue)
        {
            if (result == null)
            {
                throw new ArgumentNullException(nameof(result));
            }
            if (getTranslationValue == null)
            {
                throw new ArgumentNullException(nameof(getTranslationValue));
            }

            // Rows with too few drill-downs to reach drillDownIndex are skipped. A null
            // translation leaves the drill-down as it is; otherwise it is replaced by one keeping
            // the original value and carrying the translation.
            foreach (var row in result.GetRows().Where(item => drillDownIndex < item.DrillDowns.Count))
            {
                var current = row.DrillDowns[drillDownIndex];
                object translatedValue = getTranslationValue(current.Value);
                if (translatedValue != null)
                {
                    row.DrillDowns[drillDownIndex] = new ResultDrillDown(current.Value, translatedValue);
                }
            }
        }

        /// <summary>
        /// Insert in result translation serieses.
        /// </summary>
        public void InsertTranslationSeries(ResultTable result, List<Tuple<ObjectQueryParameters, ResultTable, int>> translations, IReadOnlyList<ResultSeriesMapping> mapping)
        {
            if (result == null)
            {
                throw new ArgumentNullException(nameof(result));
            }
            if (translations == null)
            {
                throw new ArgumentNullException(nameof(translations));
            }
            if (mapping == null)
            {
                throw new ArgumentNullException(nameof(mapping));
            }

            // For each translation query, finds the drill-down using the same translation table
            // and fills the mapped series cells of rows whose deepest drill-down is that one.
            var translationsByTable = TranslationsById(translations);

            foreach (var translation in translations)
            {
                // Pairs of joined column and column in the translation row, for every mapping
                // entry pointing at this input. If mapping position 3 holds (2, 1) and this is
                // input 2, a row whose drill-down value is 7 gets in column 3 the translation from
                // column 1 of the translation row keyed 7.
                List<KeyValuePair<int, int>> indexes = Enumerable.Range(0, mapping.Count)
                                            .Select(idx => new { idx, item = mapping[idx] })
                                            .Where(a => a.item.ParametersIndex == translation.Item3)
                                            .Select(a => Pair.Create(a.idx, a.item.SeriesIndex))
                                            .ToList();

                var drillDownIndex = Parameters.DrillDowns.IndexOf(item => item.Translation.ObjectIdOrDefault() == translation.Item1.ObjectId.Value);
                IDictionary<object, ItemCollection<TranslationCell>> mapTranslation;
                // Inputs without rows are absent from translationsByTable and are skipped.
                if (!translationsByTable.TryGetValue(translation.Item1.ObjectId.Value, out mapTranslation))
                {
                    continue;
                }

                var rows = result.GetRows();
                foreach (var row in rows)
                {
                    // Rows deeper or shallower than the translated drill-down keep their cells.
                    if (drillDownIndex == row.DrillDowns.Count - 1)
                    {
                        var rowValue = row.DrillDowns[drillDownIndex].Value;
                        var intermediateTranslationItem = rowValue == null ? null : mapTranslation.GetValueOrDefault(rowValue);
                        if (intermediateTranslationItem == null)
                            continue;

                        foreach (var item in indexes)
                        {
                            // The new cell has no value of its own, only the translation from the
                            // chosen column.
                            row.Values[item.Key] = new ResultCell(null, intermediateTranslationItem[item.Value].Value);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Join tables by drilldowns.
        /// </summary>
        ResultTable Join(ICollection<Tuple<ICollection<DrillDownKey>, ResultTable, int>> results, IReadOnlyList<ResultSeriesMapping> mapping, bool byOrder = false)
        {
            if (results == null)
            {
                throw new ArgumentNullException(nameof(results));
            }
            if (mapping == null)
            {
                throw new ArgumentNullException(nameof(mapping));
            }

            IList<IGrouping<ICollection<DrillDownKey>, ResultPart>> parts = GetPartGroups(results, mapping);

            // Holds the smallest key length among the groups, so only the least detailed level may
            // carry totals; with no groups it is 0 and the result stays empty.
            int maxDrillDownsCount = parts.Any() ? parts.Min(item => item.Key.Count) : 0;

            var result = new ResultTable();
            foreach (var part in parts)
            {
                // totals are joined only for the part with the shortest drilldowns
                bool joinTotal = part.Key.Count == maxDrillDownsCount &&
                                 Parameters.CalculateTotalsMode.HasFlag(CalculateTotalsMode.Totals) &&
                                 part.Any(item => item.ResultTable.TotalCells.Any());

                // Row-position joining is used when the caller asks for it or for a record query's
                // group without drill-downs; these rows are stored under an empty key even when
                // the group's key is not empty.
                if (byOrder || (part.Key.Count == 0 && this.Parameters.IsRecordQuery()))
                {
                    var joiner = JoinByOrder(part.ToList(), joinTotal);
                    result.PartialRows.Add(new ItemCollection<DrillDownKey>(), joiner.Rows);
                    if (joinTotal)
                    {
                        result.TotalCells.AddRange(joiner.TotalCells);
                    }
                }
                else
                {
                    // Otherwise rows are matched by drill-down values and the block is stored
                    // under the group's key.
                    JoinPart joiner = new JoinPart(this.Parameters, part.Key);
                    foreach (var resultPart in part)
                    {
                        foreach (var row in resultPart.ResultTable.Rows)
                        {
                            joiner.Add(row, resultPart.Indexes);
                        }
                        // Parts without total cells are skipped; JoinPart's total starts as empty
                        // cells, so their columns stay empty.
                        if (joinTotal && resultPart.ResultTable.TotalCells.Any())
                        {
                            joiner.AddTotal(resultPart.ResultTable.TotalCells, resultPart.Indexes);
                        }
                    }

                    result.PartialRows.Add(joiner.DrillDowns.AsItemCollection(), joiner.GetRows().AsItemCollection());
                    if (joinTotal)
                    {
                        result.TotalCells.AddRange(joiner.GetTotal());
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Get indexes with subselect Ids.
        /// </summary>
        static List<ItemCollection<object>> JoinIds(List<ItemCollection<object>> idSets, ICollection<object> translationIds)
        {
            if (idSets == null)
            {
                throw new ArgumentNullException(nameof(idSets));
            }
            if (translationIds == null)
            {
                throw new ArgumentNullException(nameof(translationIds));
            }

            // Extends the running cross product by one dimension. Without sets yet, each id
            // becomes a set of its own; otherwise each set is combined with each id, set-major, so
            // sets a1, a2 and ids b1, b2 give a1b1, a1b2, a2b1, a2b2. Empty translationIds yields
            // an empty list, leaving no combinations.
            if (!idSets.Any())
            {
                return translationIds.Select(id => { var a = new ItemCollection<object>(); a.Add(id); return a; }).ToList();
            }

            return idSets.SelectMany(set => translationIds, (set, id) => { var idSet = new ItemCollection<object> { set }; idSet.Add(id); return idSet; }).ToList();
        }

        /// <summary>
        /// This predicate is used for creating drilldowns for new type of columns. Value calculated using cross product not found in a table, so need to create that.
        /// </summary>
        /// <param name="keys">DrillDowns collection.</param>
        /// <param name="indexes">Indexes of crossed columns.</param>
        /// <param name="seriesesCount">Series count of this block.</param>
        /// <returns>
        /// Combiner for drilldowns with rows.
        /// </returns>
        static Func<ItemCollection<object>, IEnumerable<ResultRow>, IEnumerable<ResultRow>> CreateResultSelector(IReadOnlyList<DrillDownKey> keys, ICollection<int> indexes, int seriesesCount)
        {
            if (keys == null)
            {
                throw new ArgumentNullException(nameof(keys));
            }
            if (indexes == null)
            {
                throw new ArgumentNullException(nameof(indexes));
            }
            if (seriesesCount < 0)
            {
                throw new ArgumentOutOfRangeException(nameof(seriesesCount), "seriesesCount < 0");
            }

            // create functions to get DrillDown element
            List<Func<ItemCollection<object>, ResultDrillDown>> createDrillDown = new List<Func<ItemCollection<object>, ResultDrillDown>>(keys.Count);
            for (int idx = 0; idx < keys.Count; idx++)
            {
                // copy variables to local 
                var key = keys[idx];
                // Position of this drill-down inside each id combination, or null when it was not
                // crossed; with keys [A,B,C] and indexes [0,2], A reads item 0, B gets null and C
                // reads item 1.
                int? ddIdx = indexes.Contains(idx) ? (int?)indexes.IndexOf(idx) : null;

                Func<ItemCollection<object>, ResultDrillDown> creator;
                // Timed drill-downs take their id cast to DateTime? together with the key's
                // frequency; other drill-downs carry no frequency.
                if (key.IsTimed)
                {
                    creator = items => new ResultDrillDown(ddIdx != null ? (DateTime?)items[ddIdx.Value] : null, key.Frequency);
                }
                else
                {
                    creator = items => new ResultDrillDown(ddIdx != null ? items[ddIdx.Value] : null, null);
                }

                createDrillDown.Add(creator);
            }

            // create row with empty cells
            var emptyRow = new Func<ItemCollection<object>, ResultRow>(values =>
            {
                // Applies each creator to the combination, giving one drill-down per key.
                var dd = createDrillDown.Select(func => func(values));
                var row = Enumerable.Repeat(ResultCell.Empty, seriesesCount);
                return new ResultRow(dd, row, false);
            });

            // Serves as the GroupJoin result selector: existing rows are returned unchanged, and
            // only a combination without rows gets a new row whose series cells are all empty.
            return (ids, rows) =>
            {
                // case: no rows in left table
                if (!rows.Any())
                {
                    return Sequence.Single(emptyRow(ids));
                }

                return rows;
            };
        }
    }
}
