/*
 * Assembles and post-processes query result rows. JoinResults takes result sets keyed by
 * drill-down depth and indexes each deeper set by its parent's drill-down values through
 * GetResultsDictionary and GetRowKey. It then walks the shallowest set, placing each row before
 * the descendants that the recursive GetSubRows finds for it. ApplyCumulativeValues turns
 * cumulative series columns into running totals over time-ordered rows, and SumRows and SumCells
 * add each row onto the one before it. The GetDefaultResult overloads build a table either from a
 * single totals row or from empty cells.
 */
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Linq;
using IxbeDor.Insight.Common;
using IxbeDor.Insight.Common.TypeUtils;
using IxbeDor.Insight.DataDefs;
using Newtonsoft.Json.Linq;

namespace IxbeDor.Insight.DataProcessing
{
    public static partial class ResultProcessing
    {
        /// <summary>
        /// Returns rows flattened depth-first: each row of the shallowest level is followed by its
        /// matching rows from deeper levels. With showOthers, a top-level row is kept only when at
        /// least one deeper row matches it.
        /// </summary>
        public static IList<ResultRow> JoinResults(IDictionary<ItemCollection<DrillDownKey>, ItemCollection<ResultRow>> rows, Boolean showOthers)
        {
            if (rows == null)
            {
                throw new ArgumentNullException(nameof(rows));
            }

            // Empty input, or sets that are all empty, yields a new empty list rather than null.
            if ((rows.Count == 0) || (!rows.Values.SelectMany(item => item).Any()))
            {
                return new List<ResultRow>();
            }

            if (rows.Count == 1)
            {
                // A single set is returned itself, whatever its depth, without regrouping.
                return rows.First().Value;
            }

            // Depths of the sets in ascending order; for example, keys of 1, 3 and 4 drill-downs
            // give [1, 3, 4].
            var levels = rows.Keys.Select(item => item.Count).OrderBy(item => item).ToList();

            var shifts = new Dictionary<Int32, Int32>();

            // Maps each depth to the gap to the next one, so [1, 3, 4] gives {1: 2, 3: 1}. Two
            // sets of equal depth would add the same key twice, and Dictionary.Add throws on that.
            for (var i = 1; i < levels.Count; i++)
            {
                shifts.Add(levels[i-1],levels[i] - levels[i-1]);
            }

            // Every non-empty set except the shallowest, keyed by its depth and grouped by the
            // drill-down prefix that its parent rows carry.
            var allRows = rows.Where(item => item.Value.Count > 0 && item.Key.Count != levels[0]).Select(item =>
                Pair.Create(item.Key.Count, GetResultsDictionary(item, shifts))).ToDictionary();

            // If the shallowest set is empty, FirstOrDefault yields a default pair whose Value is
            // null, which is handled below.
            var drillDownRows = rows.FirstOrDefault(item => item.Value.Count > 0 && item.Key.Count == levels[0]).Value;

            if (drillDownRows == null)
            {
                return new List<ResultRow>();
            }

            if (allRows.Count <= 0)
            {
                return drillDownRows;
            }

            var result = new List<ResultRow>();

            foreach (var row in drillDownRows)
            {
                var subRows = GetSubRows(row, allRows, shifts);

                // With showOthers, a row that has no deeper level or no matching children is
                // skipped entirely.
                if (showOthers && subRows == null)
                {
                    continue;
                }

                result.Add(row);
                // The count before the children are appended lets the check below tell whether any
                // were added, and drop the parent again if none were.
                var resultCount = result.Count;
                result.AddRange(subRows ?? Enumerable.Empty<ResultRow>());

                if (showOthers && result.Count == resultCount)
                {
                    result.RemoveAt(result.Count - 1);
                }
            }

            return result;
        }

        /// <summary>
        /// Builds the fallback table from reader parameters by delegating to the count-based
        /// overload.
        /// </summary>
        public static ResultTable GetDefaultResult(ReaderParameters parameters, IList<ResultRow> result = null)
        {
            if (parameters == null)
            {
                throw new ArgumentNullException(nameof(parameters));
            }

            return GetDefaultResult(parameters.DrillDowns.Count, parameters.Results.Count, parameters.CalculateTotals, result);
        }

        private static ResultTable GetDefaultResult(ObjectQueryParameters parameters, IList<ResultRow> result = null)
        {
            if (parameters == null)
            {
                throw new ArgumentNullException(nameof(parameters));
            }

            // Only the Totals flag of CalculateTotalsMode counts as calculating totals here.
            return GetDefaultResult(parameters.DrillDowns.Count, parameters.Serieses.Count, parameters.CalculateTotalsMode.HasFlag(CalculateTotalsMode.Totals), result);
        }

        private static ResultTable GetDefaultResult(Int32 drillDownsCount, Int32 resultsCount, Boolean calculateTotals, IList<ResultRow> result = null)
        {
            // The single row's cells are reused only when it is the sole row, totals are requested
            // and there are no drill-downs. Otherwise the table gets one empty cell per result.
            var jtokens = result != null 
                               && result.Count == 1 
                               && calculateTotals 
                               && drillDownsCount == 0 
                ? result[0].Values 
                : EmptyCells(resultsCount);
            return new ResultTable(null, jtokens);
        }

        private static IEnumerable<ResultCell> EmptyCells(Int32 resultsCount)
        {
            return Enumerable.Repeat(ResultCell.Empty, resultsCount);
        }

        /// <summary>
        /// Wraps one row without drill-downs in a set with an empty key so ApplyFixedValues and
        /// ApplyAbsentLines can run on it. The set is not returned, so only the changes those calls
        /// make to the passed objects remain.
        /// </summary>
        private static void ProcessSingleRow(ResultProcessingParameters processingParameters, IList<ResultCell> row)
        {
            if (processingParameters == null)
            {
                throw new ArgumentNullException(nameof(processingParameters));
            }

            if (row == null)
            {
                throw new ArgumentNullException(nameof(row));
            }

            var resultRow = new ResultRow(null, row);
            var rowCollection = new ItemCollection<DrillDownKey>();
            var resultRowCollection = new ItemCollection<ResultRow> { resultRow };
            var resultSet = new KeyValuePair<ItemCollection<DrillDownKey>, ItemCollection<ResultRow>>(rowCollection, resultRowCollection);

            ApplyFixedValues(resultSet, processingParameters);
            ApplyAbsentLines(resultSet, processingParameters);
        }

        /// <summary>
        /// Groups a set's rows by the drill-down prefix they share with their parent row. The
        /// prefix drops the last N drill-downs, where N is the gap from the nearest shallower depth
        /// in levels. With {1: 2, 3: 1}, a depth-4 set drops 1 and a depth-3 set drops 2. Without
        /// levels, the full drill-downs are the key.
        /// </summary>
        private static IDictionary<ICollection<ResultDrillDown>, IList<ResultRow>> GetResultsDictionary(KeyValuePair<ItemCollection<DrillDownKey>, ItemCollection<ResultRow>> results, IDictionary<Int32, Int32> levels = null)
        {
            if (results.Value == null)
            {
                throw new ArgumentNullException(nameof(results));
            }

            var result = new Dictionary<ICollection<ResultDrillDown>, IList<ResultRow>>(DrillDownCollectionComparer);

            if (results.Value.Count == 0)
            {
                return result;
            }

            // Only the first row is checked for drill-downs, because the rows of a set are
            // expected to share its depth.
            if (results.Value[0].DrillDowns.Count == 0)
            {
                throw new ArgumentException("ScopValues is null or empty");
            }

            // Last throws if no shallower depth is present, so this must only be called for sets
            // deeper than the shallowest.
            var subLevel = levels?.Last(kv => kv.Key < results.Key.Count).Value ?? 0;

            foreach (var row in results.Value)
            {
                var key = GetRowKey(row.DrillDowns, subLevel, false);

                // Rows with equal prefixes under DrillDownCollectionComparer share one list, in
                // input order.
                result.GetOrAdd(key, () => new List<ResultRow>()).Add(row);
            }

            return result;
        }

        #region Internal Methods

        /// <summary>
        /// Turns each cumulative series column into a running total across rows: a row's cell
        /// becomes its own value plus the already accumulated value of the row before it.
        /// </summary>
        internal static void ApplyCumulativeValues(KeyValuePair<ItemCollection<DrillDownKey>, ItemCollection<ResultRow>> resultSet, ResultProcessingParameters parameters)
        {
            if (parameters == null)
            {
                throw new ArgumentNullException(nameof(parameters));
            }

            if (resultSet.Value == null || resultSet.Value.Count == 0)
            {
                return;
            }

            var metadataService = new MetadataService(id => parameters.Project);
            var drilldowns = resultSet.Key.Select(item => parameters.Parameters.DrillDowns[item]).ToList();
            // Maps each series index to the value type used for summing, for cumulative series
            // only. A series whose type resolves to null is left out and not accumulated.
            var idxComulative = Sequence.Indexed(parameters.Parameters.Serieses).Where(pair => pair.Key.IsCumulative).Select(pair => new { type = QuerySeriesTypeBuilder.GetTypeAfterAbsentValue(parameters.Parameters, drilldowns, pair.Key, metadataService.GetMetadata(parameters.Parameters.SourceId, pair.Key.Source.ObjectId)), pair }).Where(a => a.type != null).Select(a => Pair.Create(a.pair.Value, a.type)).ToDictionary();

            if (idxComulative.Count == 0)
            {
                return;
            }

            var resultRows = resultSet.Value;

            // Positions of timed drill-downs ordered by Frequency; the last one drives the row
            // order below.
            var timeIdx = Enumerable.Range(0, resultSet.Key.Count).Select(idx => new { item = resultSet.Key[idx], idx }).Where(a => a.item.IsTimed).OrderBy(a => a.item.Frequency).Select(a => (Int32?)a.idx).ToList();
            var scopeIdx = Enumerable.Range(0, resultSet.Key.Count).Select(idx => new { item = resultSet.Key[idx], idx }).Where(a => !a.item.IsTimed).Select(a => a.idx).ToList();

            // Null when no drill-down is timed, in which case rows keep their input order.
            var idxTime = timeIdx.LastOrDefault();

            var orderedRows = idxTime != null ? resultRows.OrderBy(item => GetStartIntereval(item.DrillDowns, idxTime.Value)) : resultRows.AsEnumerable();

            // With a single drill-down, all rows form one chain of totals.
            if (resultSet.Key.Count == 1)
            {
                ResultRow previousRow = null;
                foreach (var row in orderedRows)
                {
                    AccumulateRow(previousRow, row);
                    previousRow = row;
                }

                return;
            }

            // Rows with equal non-timed drill-down values form one group, and each group is
            // accumulated separately in the time order of orderedRows.
            var groupedByScope = orderedRows.GroupBy(item => scopeIdx.Select(idx => item.DrillDowns[idx]).ToList(), item => item, DrillDownCollectionComparer);

            // Set only when there are two or more timed drill-downs. Otherwise every date below is
            // null, so all rows of a group chain together.
            var maxTimesIdx = timeIdx.Count > 1 ? timeIdx[timeIdx.Count - 1] : (Int32?)null;

            foreach (var group in groupedByScope)
            {
                ResultRow previousRow = null;
                DateTime? previousDate = null;
                foreach (var row in group)
                {
                    var date = maxTimesIdx != null ? GetStartIntereval(row.DrillDowns, maxTimesIdx.Value) : (DateTime?)null;
                    // With dates, accumulation continues only while the start date of the last
                    // timed drill-down matches the previous row's. A new date restarts the chain,
                    // because the first row with that date is not added to.
                    if (date == previousDate)
                    {
                        AccumulateRow(previousRow, row);
                    }
                    previousDate = date;
                    previousRow = row;
                }
            }

            void AccumulateRow(ResultRow previous, ResultRow current)
            {
                if (previous == null)
                {
                    return;
                }

                // The running totals replace the current row's cells, so the next row adds onto
                // them.
                var sums = SumRows(previous.Values, current.Values, idxComulative);
                // sums has one cell per current cell, so the row's length is unchanged.
                for (var i = 0; i < sums.Count; i++)
                    current.Values[i] = sums[i];
            }
        }

        #endregion
        #region Private Methods

        /// <summary>
        /// Adds two cells of a cumulative column, treating a cell whose Result is null as absent.
        /// Current 5 with previous null gives 5, both null gives null, and only two present values
        /// go through Arithmetic.Sum with the column type.
        /// </summary>
        private static ResultCell SumCells(ResultCell current, ResultCell previous, MetadataType type)
        {
            if (current == null)
            {
                throw new ArgumentNullException(nameof(current));
            }

            if (previous == null)
            {
                throw new ArgumentNullException(nameof(previous));
            }

            if (type == null)
            {
                throw new ArgumentNullException(nameof(type));
            }

            var objCurrent = current.Result();
            var objPrevious = previous.Result();
            var newVal = objCurrent != null && objPrevious != null ? Arithmetic.Sum(objCurrent, objPrevious, type) : objCurrent ?? objPrevious;
            return NewCell(newVal, current);
        }

        /// <summary>
        /// Returns a new list the length of currentRow. Columns listed in columnIndexes are summed
        /// with prevRow's cell at the same index, and the rest are taken from currentRow unchanged,
        /// so prevRow must have at least as many cells.
        /// </summary>
        private static IList<ResultCell> SumRows(IList<ResultCell> prevRow, IList<ResultCell> currentRow, IDictionary<Int32, MetadataType> columnIndexes)
        {
            if (prevRow == null)
            {
                throw new ArgumentNullException(nameof(prevRow));
            }

            if (currentRow == null)
            {
                throw new ArgumentNullException(nameof(currentRow));
            }

            if (columnIndexes == null)
            {
                throw new ArgumentNullException(nameof(columnIndexes));
            }

            var result = new List<ResultCell>(currentRow.Count);

            for (var i = 0; i < currentRow.Count; i++)
            {
                var updatedCell = columnIndexes.TryGetValue(i, out var meta) ? SumCells(currentRow[i], prevRow[i], meta) : currentRow[i];

                result.Add(updatedCell);
            }

            return result;
        }

        /// <summary>
        /// Finds the rows one level deeper whose parent prefix equals this row's full drill-downs,
        /// each followed recursively by its own descendants. A depth-1 row [A] with shift 2 looks
        /// up [A] in the depth-3 set and yields [A, x, y], then that row's depth-4 rows. Returns
        /// null when there is no deeper level or no match.
        /// </summary>
        private static IEnumerable<ResultRow> GetSubRows(ResultRow row, IDictionary<Int32, IDictionary<ICollection<ResultDrillDown>, IList<ResultRow>>> allRows, IDictionary<int, int> shifts)
        {
            if (row == null)
            {
                throw new ArgumentNullException(nameof(row));
            }

            if (allRows == null)
            {
                throw new ArgumentNullException(nameof(allRows));
            }

            if (shifts == null)
            {
                throw new ArgumentNullException(nameof(shifts));
            }

            // The row's drill-down count picks its depth; the deepest depth has no shift, which
            // ends the recursion.
            var shift = shifts.GetValueOrDefault(row.DrillDowns.Count, 0);

            if (shift == 0)
            {
                return null;
            }

            var levelRows = allRows.GetValueOrDefault(row.DrillDowns.Count + shift, null);

            if (levelRows == null)
            {
                return null;
            }

            // A shift of 0 returns the drill-downs unchanged, which matches the prefixes built by
            // GetResultsDictionary.
            var key = GetRowKey(row.DrillDowns, 0, true);

            var result = MultiDictionary.GetValueOrDefault(levelRows, key);

            if (result == null)
            {
                return null;
            }

            // Lazily yields each child, then its descendants when it has any; the sequence is
            // rebuilt each time it is enumerated.
            return result.Select(item => new { item, subRows = GetSubRows(item, allRows, shifts) }).Select(a => new { a, seq = a.subRows == null ? Sequence.Single(a.item) : a.subRows.Prepend(a.item) }).SelectMany(a => a.seq);
        }

        /// <summary>
        /// Trims drill-downs for keys: shiftFromStart skips the first shift items, otherwise the
        /// last shift items are dropped. [A, B, C] with shift 1 gives [B, C] or [A, B]. A shift of
        /// 0 returns the same collection.
        /// </summary>
        private static ICollection<ResultDrillDown> GetRowKey(ICollection<ResultDrillDown> drillDowns, Int32 shift, bool shiftFromStart = true)
        {
            if (drillDowns == null)
            {
                throw new ArgumentNullException(nameof(drillDowns));
            }

            if (shift == 0)
            {
                return drillDowns;
            }

            return shiftFromStart ? drillDowns.Skip(shift).ToList() : drillDowns.Take(drillDowns.Count - shift).ToList();
        }

        #endregion
    }

}
