/*
 * Orders, pages and post-processes query result tables whose rows are grouped by drilldowns.
 * GetOrderBy decides which drilldowns and series take part in ordering. GetSortings turns those
 * choices into FieldSorting entries, each with a value comparer and a translation comparer.
 * SortWithDrillDowns applies the sortings either through a branch-aware row manager or through a
 * single comparer. WithPaging cuts one page out of the rows and out of the top-level partial row
 * sets. Process runs a fixed sequence of timed steps over every partial row set, then over the
 * total and other cells, and joins the sets back into one table.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using System.Linq;
using System.Collections;
using IxbeDor.Insight.Common.TypeUtils;
using IxbeDor.Insight.Common;
using IxbeDor.Insight.DataDefs.DocumentModels;
using System.Diagnostics.CodeAnalysis;

namespace IxbeDor.Insight.DataProcessing
{
    public static partial class ResultProcessing
    {
        #region private methods
        /// <summary>
        /// Sorts the result rows for a query that has at least one drilldown. With several
        /// drilldowns, rows are ordered inside their branches by BranchRowManager. With a single
        /// drilldown, the flat row list is ordered with a PLINQ OrderBy. The input table is left
        /// untouched and a new list is returned, except when there are fewer than two rows.
        /// </summary>
        [ExcludeFromCodeCoverage]
        private static IList<ResultRow> SortWithDrillDowns(ResultTable result, IList<FieldSorting> sortings, ObjectQueryParameters parameters)
        {
            if (result == null) throw new ArgumentNullException("result");
            if (sortings == null) throw new ArgumentNullException("sortings");
            if (parameters == null) throw new ArgumentNullException("parameters");

            if (parameters.DrillDowns.Count < 1)
                throw new ArgumentException("metod is applicable for at least 1 drilldown");

            // With zero or one row there is nothing to order, so the table's own row list is
            // returned rather than a copy.
            if (result.Rows.Count < 2)
                return result.Rows;

            IList<ResultRow> rows;

            if (parameters.DrillDowns.Count > 1)
            {
                // The manager is given the nesting depth below the top level (drilldown count
                // minus one) together with every sorting.
                var rowManager = new BranchRowManager(parameters.DrillDowns.Count - 1, sortings);
                rows = rowManager.GetSortedRows(result.Rows).ToList();
            }
            else
            {
                // Only the first sorting is used here, so the list must hold at least one entry,
                // and any further entries are ignored.
                var comparer = new FieldComparer(sortings[0]);
                rows = result.Rows.AsParallel().OrderBy(row => row, comparer).ToList();
            }

            return rows;
        }
        /// <summary>
        /// Builds one FieldSorting for each order-by entry chosen by GetOrderBy. Each entry records
        /// where the field sits in a row (series values or drilldowns), how to read its value and
        /// translation, and which comparers to use. Drilldowns that are absent from drillDowns are
        /// skipped, so the result can be shorter than the order-by list.
        /// </summary>
        [ExcludeFromCodeCoverage]
        private static IList<FieldSorting> GetSortings(ObjectQueryParameters parameters, IFieldMetadataAccessor metadataAccessor, IList<QueryDrillDown> drillDowns)
        {
            if (parameters == null) throw new ArgumentNullException("parameters");

            // Fields without metadata fall back to the default object comparer; fields with
            // metadata get a type-specific comparer. Either comparer is reversed for descending
            // order.
            Func<MetadataType, SortOptions, IComparer> getComparer = (metadataType, sortOption) =>
                                                                        {
                                                                            return metadataType == null ? GetDefaultObjectComparer(sortOption) : GetObjectComparer(metadataType, sortOption);
                                                                        };
            var result = new List<FieldSorting>(parameters.OrderBy.Count);
            // These map each drilldown and each series to its position in its list. ToDictionary
            // throws if the same item appears twice.
            var drillDownIndexes = (from item in drillDowns.Select((item, index) => new { item, index })
                                    select item).ToDictionary(item => item.item, item => item.index);
            var seriesIndexes = (from item in parameters.Serieses.Select((item, index) => new { item, index })
                                 select item).ToDictionary(item => item.item, item => item.index);

            foreach (var orderByItem in GetOrderBy(parameters, drillDowns))
            {
                var fieldSorting = new FieldSorting();

                MetadataType metadataType;
                bool isCoded;

                var translationTableMetadataType = metadataAccessor.GetTranslationTableMetadataType(orderByItem.Key.Translation);
                var drillDown = orderByItem.Key as QueryDrillDown;
                var series = orderByItem.Key as QuerySeries;
                // A drilldown that has an entry in OrderBySeries is sorted by that series' values
                // instead of its own value.
                if (drillDown != null)
                    parameters.OrderBySeries.TryGetValue(drillDown.Key, out series);
                if (series != null)
                {
                    metadataType = metadataAccessor.GetSeriesMetadataType(series, drillDowns);

                    // The indexer throws KeyNotFoundException if the series is not one of
                    // parameters.Serieses.
                    var index = seriesIndexes[series];
                    fieldSorting.GetValue = row => row.Values[index].Value;
                    fieldSorting.GetTranslation = row => row.Values[index].Translation;
                    fieldSorting.Index = index;
                    isCoded = series.Translation.HasValue || series.IsTranslationSeries();
                }
                else if (drillDown != null)
                {
                    // Declared inside the loop, so each GetValue/GetTranslation lambda captures
                    // its own position rather than the last one.
                    int index;

                    metadataType = metadataAccessor.GetDrillDownMetadataType(drillDown);

                    // If current drilldown is not from configuration
                    if (!drillDownIndexes.TryGetValue(drillDown, out index))
                        continue;

                    fieldSorting.GetValue = row => row.DrillDowns[index].Value;
                    fieldSorting.GetTranslation = row => row.DrillDowns[index].Translation;
                    fieldSorting.Index = index;
                    isCoded = drillDown.Translation.HasValue || drillDown.Key.IsProcess;
                    fieldSorting.IsDrillDown = true;
                }
                else
                {
                    // An order-by key that is neither a series nor a drilldown has no known row
                    // position.
                    throw new Exception("Unable to get field metadata");
                }

                // Sorting by translation happens only when the option asks for it and the field is
                // coded, or the whole query is a translation-table query. Otherwise raw values are
                // compared.
                fieldSorting.UseTranslation = orderByItem.Value.ByTranslation &&
                                              (isCoded || parameters.IsTranslationTable());

                fieldSorting.ValueComparer = getComparer(metadataType, orderByItem.Value);
                // The translation comparer is built from the translation table's metadata type and
                // falls back to the default comparer when that type is null.
                fieldSorting.TranslationComparer = getComparer(translationTableMetadataType, orderByItem.Value);

                result.Add(fieldSorting);
            }

            return result;
        }
        /// <summary>
        /// Chooses the columns and sort options used for ordering. Without drilldowns,
        /// parameters.OrderBy itself is returned, not a copy.
        /// </summary>
        [ExcludeFromCodeCoverage]
        private static ItemOrderedDictionary<IQueryColumn, SortOptions> GetOrderBy(ObjectQueryParameters parameters, IList<QueryDrillDown> drillDowns)
        {
            if (parameters == null) throw new ArgumentNullException("parameters");

            if (!drillDowns.Any()) return parameters.OrderBy;

            var result = new ItemOrderedDictionary<IQueryColumn, SortOptions>();

            // For record queries, series entries are kept and drilldown entries are kept only if
            // they appear in drillDowns. If nothing survives, the first drilldown is sorted
            // ascending.
            if (parameters.IsRecordQuery())
            {
                Func<IQueryColumn, bool> isAvailable = column =>
                                                       {
                                                           var drillDown = column as QueryDrillDown;
                                                           return drillDown == null || drillDowns.Contains(drillDown);
                                                       };

                result.AddRange(parameters.OrderBy.Where(item => isAvailable(item.Key)));

                if (!result.Any())
                {
                    var key = drillDowns.First();
                    if (key != null)
                        result.Add(Pair.Create(key as IQueryColumn, SortOptions.Ascending));
                }
            }
            else
            {
                // For other queries, only drilldowns are used, in drilldown order. Every drilldown
                // except the last is always present, with default options if it is not in OrderBy.
                // The last one is added only if OrderBy names it. Example: drilldowns A, B, C and
                // OrderBy {C: descending} give A default, B default, C descending; an empty
                // OrderBy gives only A and B.
                var lastItem = drillDowns.Count - 1;
                for (int i = 0; i < lastItem; i++)
                {
                    var drillDown = drillDowns[i];
                    SortOptions options;
                    if (!parameters.OrderBy.TryGetValue(drillDown, out options))
                        options = new SortOptions();

                    result.Add(drillDown, options);
                }

                var lastDrillDown = drillDowns[lastItem];
                SortOptions lastOptions;
                if (parameters.OrderBy.TryGetValue(lastDrillDown, out lastOptions))
                    result.Add(lastDrillDown, lastOptions);
            }

            return result;
        }
        [ExcludeFromCodeCoverage]
        private static IComparer GetObjectComparer(MetadataType metadataType, SortOptions sortOptions)
        {
            // Descending order is obtained by reversing the ascending comparer for the metadata
            // type.
            return !sortOptions.IsAscending ? DimensionComparers.GetComparer(metadataType).Reverse() : DimensionComparers.GetComparer(metadataType);
        }
        [ExcludeFromCodeCoverage]
        private static IComparer GetDefaultObjectComparer(SortOptions sortOptions)
        {
            return !sortOptions.IsAscending ? Comparer<object>.Default.Reverse() : Comparer<object>.Default;
        }
        /// <summary>
        /// Counts the rows for paging. When partial rows exist, this is the row count of the first
        /// partial set in the dictionary's order; otherwise it is the count of the flat rows.
        /// </summary>
        [ExcludeFromCodeCoverage]
        public static int? CalculateTotalRowsCount(this ResultTable result)
        {
            if (result == null)
            {
                throw new ArgumentNullException("result");
            }

            return result.HasPartialRows ? result.PartialRows.First().Value.Count : result.Rows.Count;
        }
        /// <summary>
        /// Returns a new table holding one page of rows. Non-record queries with more than one
        /// drilldown, and empty paging, return the same table unchanged.
        /// </summary>
        [ExcludeFromCodeCoverage]
        public static ResultTable WithPaging(this ResultTable result, ObjectQueryParameters parameters, LogWriter log = null)
        {
            if (result == null) throw new ArgumentNullException("result");
            if (parameters == null) throw new ArgumentNullException("parameters");

            if ((!parameters.IsRecordQuery())
                && (parameters.DrillDowns.Count > 1))
            {
                return result;
            }

            var paging = parameters.Paging;
            if (paging.IsEmpty) return result;

            // A precomputed TotalRowCount takes precedence over counting the rows here.
            int? rowCount = result.TotalRowCount ?? result.CalculateTotalRowsCount();

            // The total is reported when the paging mode supports it, or when a first page is
            // larger than the whole result, since the count is then fully known. Example: first
            // page of size 50 over 30 rows reports 30; a later page in an unsupported mode reports
            // null.
            int? calculatedRowCount = parameters.Paging.IsCalculateRowCountSupported(parameters.CalculateRowCountMode)
                                      || (paging.IsFirst && paging.Size > rowCount)
                ? rowCount
                : null;
            // With drilldowns on mixed levels, a page counts top-level rows only and keeps their
            // child rows with them.
            var pagedRows = IsAllDrillDownsOnTheSameLevel(parameters.DrillDowns) ?
                result.Rows.Skip(paging.StartIndex).Take(paging.Size) :
                PageTopLevelDrilldown(result.Rows, paging.StartIndex, paging.Size);

            // The top-level partial sets are those with the fewest drilldown keys. Only those sets
            // get the same Skip/Take, and deeper sets are copied whole.
            var topLevelDrilldownsCount = result.PartialRows.Any() ? result.PartialRows.Keys.Min(k => k.Count) : 0;

            return new ResultTable(pagedRows, result.TotalCells, result.OtherCells, result.ColumnIntervals, calculatedRowCount)
            {
                HasDrillDownFilterValues = result.HasDrillDownFilterValues,
                DrillDownFilterValues = { result.DrillDownFilterValues },
                PartialRows =
                {
                    from partial in result.PartialRows
                    let values = partial.Key.Count == topLevelDrilldownsCount
                        ? partial.Value.Skip(paging.StartIndex).Take(paging.Size).AsItemCollection()
                        : partial.Value
                    select Pair.Create(partial.Key, values)
                }
            };
        }

        /// <summary>
        /// True for an empty collection, or when every drilldown shares the first one's level.
        /// </summary>
        [ExcludeFromCodeCoverage]
        private static bool IsAllDrillDownsOnTheSameLevel(QueryDrillDownCollection drilldowns)
        {
            var firstDrillDown = drilldowns.FirstOrDefault();
            return firstDrillDown == null || drilldowns.All(d => d.Level == firstDrillDown.Level);
        }
        /// <summary>
        /// Lazily yields the rows of the top-level groups numbered from startIndex up to, but not
        /// including, startIndex + count. A row is top-level when its drilldown count equals that
        /// of the first row, and each such row starts a new group. Example: with startIndex 1 and
        /// count 1, the rows T0, c, T1, c, c, T2 get group numbers 0, 0, 1, 1, 1, 2. T1 and its two
        /// children are yielded, and enumeration stops at T2. The sequence is enumerated twice,
        /// once for the first row and once in the loop.
        /// </summary>
        [ExcludeFromCodeCoverage]
        private static IEnumerable<ResultRow> PageTopLevelDrilldown(IEnumerable<ResultRow> rows, Int32 startIndex, Int32 count)
        {
            if (rows == null) throw new ArgumentNullException("rows");

            Int32 index = -1;
            Int32 endIndex = startIndex + count;
            ResultRow firstRow = rows.FirstOrDefault();
            int topLevelDrilldownsCount = firstRow == null ? 0 : firstRow.DrillDowns.Count;

            foreach (ResultRow row in rows)
            {
                if (row.DrillDowns.Count == topLevelDrilldownsCount)
                {
                    ++index;
                }

                if (index >= startIndex && index < endIndex)
                {
                    // get items from start index
                    yield return row;
                }
                else if (index >= endIndex)
                {
                    // stop getting item from range
                    yield break;
                }
            }
        }

        #endregion

        #region public methods

        /// <summary>
        /// Post-processes a result table. The steps mutate the row sets in place, either the
        /// table's own partial sets or a single set wrapping table.Rows under all query drilldown
        /// keys, which is never empty. A new table is then built from the joined sets.
        /// OriginalRowCount is the row count of the first set keyed by exactly one drilldown, taken
        /// before any step runs, or null when there is no such set.
        /// </summary>
        public static ResultTable Process(ResultTable table
            , ResultProcessingParameters parameters
            , IDictionary<ItemCollection<DrillDownKey>, ItemCollection<ResultRow>> subAggregations = null)
        {
            if (table == null) throw new ArgumentNullException("table");
            if (parameters == null) throw new ArgumentNullException("parameters");

            var rows = table.PartialRows.Any()
                ? table.PartialRows
                : new ItemSortedDictionary<ItemCollection<DrillDownKey>, ItemCollection<ResultRow>>(ResultTable.PartialRowsComparer)
                    {
                        {parameters.Parameters.DrillDowns.Keys().ToItemCollection(), table.Rows}
                    };

            //Get topLevelDrilldownsCount
            var topLevelDrilldownsCount =
                rows.Where(item => item.Key.Count == 1).Select(item => (int?)item.Value.Count).FirstOrDefault();

            // When the table has no total cells, defaults are built from the first row set.
            var totalCells = table.TotalCells != null && table.TotalCells.Count != 0
                ? table.TotalCells
                : GetDefaultResult(parameters.Parameters, rows.FirstOrDefault().Value).TotalCells;

            //join subAggregations
            if (subAggregations != null)
                JoinSubAggregations(subAggregations, rows, totalCells);

            // The filter is built after sub-aggregations are joined, so it is derived from the
            // joined sets and is shared by the first pass and by InsertMissingRows.
            var intervalFilter = GetRowsFilter(rows, parameters);

            rows.ForEach(item =>
            {
                Process(item, parameters, intervalFilter, completely: false);
            });

            if (parameters.SkipProcessing == false)
            {
                using (var timerLogging = parameters.Log.StartStopwatch("PostProcessResults"))
                {
                    // Runs one step over every row set, timed under the step's name.
                    void processResult(Action<KeyValuePair<ItemCollection<DrillDownKey>, ItemCollection<ResultRow>>, ResultProcessingParameters> step, string name)
                    {
                        using (parameters.Log.StartStopwatch(name))
                        {
                            foreach (var item in rows)
                            {
                                step(item, parameters);
                            }
                        }
                    }

                    processResult(AjustTimeBounds, "AjustTimeBounds");

                    processResult((s, p) => InsertMissingRows(s, p.Parameters, intervalFilter), "InsertMissingRows");

                    if (parameters.Parameters.IsRecordQuery())
                    {
                        // Record queries need ObjectId set; reading Value on an empty nullable
                        // throws InvalidOperationException.
                        var record = parameters.Project.Records[parameters.Parameters.ObjectId.Value]; ;
                        processResult((s, p) => FillEmptyDrillDowns(s, p.Parameters, record), "FillEmptyDrillDowns");
                    }

                    processResult(ApplyFixedValues, "ApplyFixedValues");

                    processResult(ApplyAbsentLines, "ApplyAbsentLines");

                    processResult(ApplyCumulativeValues, "ApplyCumulativeValues");


                    // Total cells, and other cells when present, are processed as single rows
                    // after all row sets.
                    ProcessSingleRow(parameters, totalCells);

                    if (table.OtherCells != null && table.OtherCells.Count > 0)
                    {
                        ProcessSingleRow(parameters, table.OtherCells);
                    }
                }
            }
            else
            {
                parameters.Log.Print("/* Processing is skipped */");
            }

            using (var timerLogging = parameters.Log.StartStopwatch("JoinResults"))
            {
                // Whether totals are joined into the rows depends on the Totals flag of
                // CalculateTotalsMode, and the input's TotalRowCount is passed through unchanged.
                var newTable =
                    new ResultTable(JoinResults(rows, parameters.Parameters.CalculateTotalsMode.HasFlag(CalculateTotalsMode.Totals)), totalCells, table.OtherCells, table.ColumnIntervals, totalRowCount: table.TotalRowCount)
                    {
                        OriginalRowCount = topLevelDrilldownsCount,
                    };

                return newTable;
            }
        }

        #endregion
        /// <summary>
        /// Replaces, in every row, each timed drilldown whose period straddles the start of the
        /// query's time interval. Positions come from the set's key, so the set's rows are assumed
        /// to carry drilldowns in key order. A set with no timed drilldowns is left as is.
        /// </summary>
        internal static void AjustTimeBounds(KeyValuePair<ItemCollection<DrillDownKey>, ItemCollection<ResultRow>> resultSet, ResultProcessingParameters parameters)
        {
            if (parameters == null) throw new ArgumentNullException("parameters");

            var timedDrillDowns = resultSet.Key.Indexed().Where(item => item.Key.IsTimed).ToList();
            if (!timedDrillDowns.Any()) return;

            DateTime? from = parameters.Parameters.TimeInterval.Left;

            foreach (ResultRow row in resultSet.Value)
            {
                foreach (var drilldown in timedDrillDowns)
                {
                    ResultDrillDown oldDrillDown = row.DrillDowns[drilldown.Value];
                    // ajust time bounds
                    row.DrillDowns[drilldown.Value] = AjustDrillDown(oldDrillDown, from,
                        drilldown.Key.Frequency);
                }
            }
        }

        /// <summary>
        /// Returns a drilldown starting at from when the period begins before from and ends
        /// strictly after it; otherwise returns the same instance. A null time or null from leaves
        /// the drilldown unchanged. Example: a monthly period beginning on the 1st, with from on
        /// the 15th of that month, is replaced by a monthly drilldown starting on the 15th. A
        /// period ending exactly at from is kept.
        /// </summary>
        private static ResultDrillDown AjustDrillDown(ResultDrillDown drillDown, DateTime? from, ETimeInterval frequency)
        {
            if (drillDown == null) throw new ArgumentNullException("drillDown");

            if (drillDown.Time != null && from != null
                && drillDown.Time < from
                && drillDown.Time.Value.AddInterval(frequency) > from)
            {
                return new ResultDrillDown(from, frequency);
            }

            return drillDown;
        }

    }
}
