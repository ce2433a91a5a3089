/*
 * Keeps rows split into RowSets by the start of their IndexInterval period and builds
 * per-dimension value indexes over those sets. LoadRows groups, sorts and replaces every set;
 * UpdateRows, DeleteRows and EditRows change selected sets by swapping in new RowSet objects
 * through WithRows, which keeps each set's PeriodStart. The binary searches by period start expect
 * RowSets in ascending period order, which LoadRows produces with the null-time set at index 0.
 * AddIndex reads the RowSets as they are when it runs and records set index and row positions, so
 * its index describes that exact layout. GenerateRebuildIndexDelegates gives one compiled call of
 * AddIndex per indexed dimension.
 */
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;
using System.ServiceModel;
using System.Threading;
using Ixbedor.Insight.Node.Model;
using IxbeDor.Insight.Common;
using IxbeDor.Insight.Common.TypeUtils;
using IxbeDor.Insight.DataDefs;
using IxbeDor.Insight.DataProcessing;

namespace Ixbedor.Insight.Node.Services
{
    internal sealed partial class RowContainer<TModel>
    {
        private sealed partial class RowContainerIndex
        {
            /// <summary>
            /// Pairs each indexed dimension with a compiled delegate that calls AddIndex&lt;T&gt;,
            /// where T is that dimension's property type. Callers can then rebuild one dimension's
            /// index without reflection at call time, passing the instance and the dimension id.
            /// </summary>
            private IList<Tuple<Action<RowContainerIndex, string>, string>> GenerateRebuildIndexDelegates()
            {
                List<Tuple<Action<RowContainerIndex, string>, string>> result = new List<Tuple<Action<RowContainerIndex, string>, string>>();

                var dimensionIdParam = Expression.Parameter(typeof(string), "dimensionId");
                // GetType() is the runtime type, and because the class is sealed it is always
                // RowContainerIndex, matching the delegate's first parameter.
                var instanceParam = Expression.Parameter(GetType(), "instance");
                var metadata = IndexManager.Container.Metadata;

                foreach (var dimensionId in IndexedDimensions)
                {
                    Type type = metadata.Dimensions[dimensionId].PropertyInfo.PropertyType;
                    // MakeGenericMethod closes the open AddIndex<T> definition over the property
                    // type, so a dimension of type int runs AddIndex<int>.
                    Expression addIndexCall = Expression.Call(instanceParam, AddIndexMethod.MakeGenericMethod(type), dimensionIdParam);
                    Expression<Action<RowContainerIndex, string>> addIndexLambda = Expression.Lambda<Action<RowContainerIndex, string>>(addIndexCall, instanceParam, dimensionIdParam);
                    Action<RowContainerIndex, string> addIndexDelegate = addIndexLambda.Compile();
                    result.Add(Tuple.Create(addIndexDelegate, dimensionId));
                }

                return result;
            }

            /// <summary>
            /// Holds the open generic definition of AddIndex. First throws
            /// InvalidOperationException if no declared non-public instance method has that name,
            /// and would pick an arbitrary one if an overload were added.
            /// </summary>
            private static readonly MethodInfo AddIndexMethod = typeof(RowContainerIndex).GetMethods(BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly).First(item => item.Name == "AddIndex");

            /// <summary>
            /// Builds the index for one dimension from runs of equal values inside each row set.
            /// Each run becomes a (set index, first row, last row) entry, and entries are grouped
            /// per value. Example: set 0 with values A, A, B gives A at (0, rows 0..1) and B at (0,
            /// rows 2..2). The entries are then flattened into one array ordered by value, plus a
            /// mapping array giving each value's slot range in it.
            /// </summary>
            private void AddIndex<T>(string dimensionId)
            {
                if (string.IsNullOrEmpty(dimensionId))
                {
                    throw new ArgumentException(@"String.IsNullOrEmpty(dimensionId)", nameof(dimensionId));
                }

                // The cast expects the dimension metadata to be a MetadataItem<string>, and any
                // other type throws InvalidCastException. The flag picks a string-aware equality
                // comparer for the dictionary.
                var comparer = ValueComparers.GetEqualityComparer<T>(((MetadataItem<string>)IndexManager.Container.Metadata.Dimensions[dimensionId].Metadata).Type.IsStringOrText());
                var indexSetDictionary = new Dictionary<T, List<IndexInfo<int>>>(IndexManager.GetValueDimensionIndexDictionaryCapacity(dimensionId), comparer);

                // Runs whose value is null go here, because Dictionary does not accept a null key.
                var nullSets = new List<IndexInfo<int>>();
                // Counts recorded runs, and its final value sizes indexSetArray below.
                int indexedRowCounter = 1;

                // The selector reads the dimension value from a row, and valueComparer decides
                // where one run ends and the next begins.
                var accessor = GetSelector<T>(IndexManager.Container.Metadata, dimensionId, IndexManager.Container.Optimizations);
                var valueComparer = GetComparer<T>(IndexManager.Container.Metadata, dimensionId);

                for (var setIndex = 0; setIndex < RowSets.Count; setIndex++)
                {
                    var rows = RowSets[setIndex].Rows;
                    // An empty set is skipped so that no run with a default value is recorded for
                    // it.
                    if (rows.Count == 0)
                    {
                        continue;
                    }

                    int indexValueStartIndex = 0;

                    var lastValue = default(T);

                    for (int i = 0; i < rows.Count; ++i)
                    {
                        var row = rows[i];
                        var value = accessor(row);

                        // For the first item
                        if (i == 0)
                            lastValue = value;
                        else if (valueComparer.Compare(value, lastValue) != 0)
                        {
                            // value != lastvalue
                            // which means lastValue completed a full chunk
                            // so we will finish it and store

                            List<IndexInfo<int>> indexItems;

                            // For a non-nullable value type T this test is always false, so only
                            // reference or Nullable types reach nullSets.
                            if (null == lastValue)
                            {
                                indexItems = nullSets;
                            }
                            else if (!indexSetDictionary.TryGetValue(lastValue, out indexItems))
                            {
                                indexItems = new List<IndexInfo<int>>();
                                indexSetDictionary.Add(lastValue, indexItems);
                            }

                            // The run ends at i - 1 because row i already holds the new value. In
                            // the A, A, B example, i = 2 closes A as rows 0..1.
                            indexItems.Add(new IndexInfo<int>(setIndex, new IndexRange(indexValueStartIndex, i - 1)));
                            ++indexedRowCounter;

                            // The next run starts at the row that broke the previous one.
                            indexValueStartIndex = i;
                            lastValue = value;
                        }
                    }

                    // last row in set
                    // so let's complete what we have - append and store

                    List<IndexInfo<int>> indexItemsForLastAccessor;

                    // The inner loop only closes a run when it sees a different value, so the last
                    // run of each set is flushed here.
                    if (null == lastValue)
                    {
                        indexItemsForLastAccessor = nullSets;
                    }
                    else if (!indexSetDictionary.TryGetValue(lastValue, out indexItemsForLastAccessor))
                    {
                        indexItemsForLastAccessor = new List<IndexInfo<int>>();
                        indexSetDictionary.Add(lastValue, indexItemsForLastAccessor);
                    }

                    if (rows.Count > 0)
                    {
                        indexItemsForLastAccessor.Add(new IndexInfo<int>(setIndex, new IndexRange(indexValueStartIndex, rows.Count - 1)));
                        ++indexedRowCounter;
                    }
                }

                // at this point we have the data collected in dictionary: value => IndexSet[]
                // and an information how much rows is expected for this index accessor
                var valuesCount = indexSetDictionary.Count;
                if (nullSets.Count > 0)
                {
                    // there is a null key at 0 index so we need to consider this
                    ++valuesCount;
                }
                // Counts distinct non-null values plus one slot for the null group when any null
                // run exists.
                IndexedDimensionsValuesCount.Add(dimensionId, valuesCount);

                // indexSetArray holds every run, and indexSetMappings holds one entry per value
                // pointing at a slot range of indexSetArray.
                var indexSetArray = new IndexInfo<int>[indexedRowCounter];
                var indexSetMappings = new IndexInfo<T>[valuesCount];

                var indexValueStartCounter = 0;
                var mappingItemCounter = 0;

                // create array and remember indexes
                IndexedContainer.DimensionIndexSets[dimensionId] = indexSetArray;
                // Both arrays are stored before they are filled. They are filled in place below,
                // so the stored references see the final contents.
                IndexedContainer.DimensionIndexSetMappings[dimensionId] = indexSetMappings;
                // Average rows per distinct value across all sets. With no rows at all, both
                // counts are zero and the double division gives NaN.
                IndexedContainer.DimensionAvgRowCountPerValue[dimensionId] = RowSets.Sum(set => set.Rows.Count) / (double)indexSetMappings.Count();

                var keys = indexSetDictionary.Keys.ToArray();
                // Sorting the keys makes the mapping entries ascend by the same comparer used to
                // split runs.
                Array.Sort(keys, valueComparer); // sort index by value

                // The null group always takes the first slots and the first mapping entry, keyed
                // by default(T).
                if (nullSets.Count > 0)
                {
                    var itemCounter = 0;
                    for (int j = 0; j < nullSets.Count; ++j)
                    {
                        indexSetArray[itemCounter++] = nullSets[j];
                    }

                    indexSetMappings[mappingItemCounter++] = new IndexInfo<T>(default(T), indexValueStartCounter, itemCounter - 1);
                    indexValueStartCounter = itemCounter;
                }

                // Each value's runs fill a contiguous block that starts where the previous block
                // ended. Example: 2 null runs, 1 run of A and 2 of B give slots 0..1, 2..2 and
                // 3..4, mapped as (default, 0, 1), (A, 2, 2), (B, 3, 4).
                foreach (var key in keys)
                {
                    var items = indexSetDictionary[key];

                    var itemCounter = indexValueStartCounter;
                    for (int j = 0; j < items.Count; ++j)
                    {
                        indexSetArray[itemCounter++] = items[j];
                    }
                    indexSetMappings[mappingItemCounter++] = new IndexInfo<T>(key, indexValueStartCounter, itemCounter - 1);
                    indexValueStartCounter = itemCounter;
                }
            }

            /// <summary>
            /// Replaces all row sets with freshly grouped and sorted ones. Rows without a time
            /// become a set with a null PeriodStart at index 0, and dated sets follow in ascending
            /// period order, each sorted by ModelComparer.
            /// </summary>
            public void LoadRows(IEnumerable<TModel> source, CancellationToken cancellationToken)
            {
                if (source == null)
                {
                    throw new ArgumentNullException(nameof(source));
                }

                List<TModel> nullDateList;
                IReadOnlyDictionary<DateTime, List<TModel>> grouped = GroupObjectValues(source, out nullDateList, cancellationToken);

                // On cancellation the existing RowSets are left as they were, because clearing
                // happens only after this check.
                if (cancellationToken.IsCancellationRequested)
                {
                    return;
                }

                using (Log.StartStopwatch("Index Rowsets ToArray"))
                {
                    RowSets.Clear();

                    if (nullDateList != null && nullDateList.Count > 0)
                    {
                        // The parallel OrderBy sorts by ModelComparer, and ToList materializes the
                        // sorted list for the set.
                        List<TModel> set = nullDateList.AsParallel().OrderBy(item => item, ModelComparer).ToList();
                        RowSets.Add(new RowSet(null, set));
                    }

                    foreach (var item in grouped.WithCancellation(cancellationToken).OrderBy(item => item.Key))
                    {
                        List<TModel> sortedRows = item.Value.AsParallel().OrderBy(row => row, ModelComparer).ToList();
                        RowSets.Add(new RowSet(item.Key, sortedRows));
                    }
                }
            }

            /// <summary>
            /// Replaces the data of the whole index periods covered by interval with the given
            /// rows. It returns true if any set was cleared or any group was written.
            /// </summary>
            public bool UpdateRows(DateTimeRange interval, IEnumerable<TModel> rows, CancellationToken cancellationToken = default(CancellationToken))
            {
                bool changed = false;

                // Widening to whole periods means every affected set lies fully inside the range,
                // so sets can be emptied outright instead of filtered row by row.
                interval = PinInterval(interval);

                var affected = GetAffectedPeriod(interval);
                // affected is null when no set falls in the range, and then nothing is cleared.
                if (affected != null)
                {
                    // Pin start point
                    int start = affected.Value.Start == int.MinValue ? 0 : affected.Value.Start;

                    // Clear affected data
                    while (start < (affected.Value.End == int.MaxValue ? RowSets.Count : affected.Value.End + 1))
                    {
                        // The set is emptied but kept in place with its PeriodStart, so set
                        // indexes do not shift and later binary searches still find that period.
                        RowSets[start] = RowSets[start].WithRows(RowContainer<TModel>.EmptyModels);
                        ++start;
                    }

                    changed = true;
                }

                List<TModel> nullDateList;
                IReadOnlyDictionary<DateTime, List<TModel>> grouped = GroupObjectValues(rows, out nullDateList, cancellationToken);

                foreach (var item in grouped)
                {
                    // A negative result is handled as the bitwise complement of the insertion
                    // point, which keeps RowSets in period order.
                    var set = BinarySearch(RowSets, 0, RowSets.Count - 1, item.Key);

                    if (set < 0)
                    {
                        RowSets.Insert(~set, new RowSet(item.Key, item.Value));
                    }
                    else
                    {
                        // Rows for an existing period replace that set's rows, which were emptied
                        // above if they fell inside the interval.
                        RowSets[set] = RowSets[set].WithRows(item.Value);
                    }

                    changed = true;
                }

                return changed;
            }

            /// <summary>
            /// Removes rows whose time lies in deleteRange. Without a time dimension every set is
            /// emptied. The result is true whenever some sets were in range or there is no time
            /// dimension, even if those sets were already empty.
            /// </summary>
            public bool DeleteRows(DateTimeRange deleteRange, CancellationToken cancellationToken = default(CancellationToken))
            {
                bool changed = false;
                if (!string.IsNullOrEmpty(RowTimeDimensionKey))
                {
                    var affected = GetAffectedPeriod(deleteRange);
                    if (affected != null)
                    {
                        // Clear affected data
                        ClearAffectedSets(deleteRange, affected.Value);
                        changed = true;
                    }
                }
                else
                {
                    ClearAllSets();
                    changed = true;
                }

                return changed;
            }

            /// <summary>
            /// Applies per-set row edits keyed by row set index, then adds the new rows as new
            /// sets. Both arguments must be non-null, and true means at least one edit entry or new
            /// set was processed.
            /// </summary>
            public bool EditRows(IEnumerable<KeyValuePair<int, IEnumerable<UpdateItem>>> updates, IEnumerable<TModel> newRows, CancellationToken cancellationToken = default(CancellationToken))
            {
                if (updates == null)
                {
                    throw new ArgumentNullException(nameof(updates));
                }
                if (newRows == null)
                {
                    throw new ArgumentNullException(nameof(newRows));
                }

                bool changed = false;
                foreach (var item in updates)
                {
                    UpdateRowSet(item.Key, item.Value);
                    changed = true;
                }

                // AddNewRowSets throws if any new row falls in a period that already has a set.
                changed |= AddNewRowSets(newRows, cancellationToken);

                return changed;
            }

            /// <summary>
            /// Rebuilds one set's row list by merging the old rows with edits whose Index is a
            /// position in the old list. Example: old [r0, r1, r2] with Add x at 1 and Delete at 2
            /// gives [r0, x, r1].
            /// </summary>
            private void UpdateRowSet(int rowSetIndex, IEnumerable<UpdateItem> updates)
            {
                IReadOnlyList<TModel> oldRowset = RowSets[rowSetIndex].Rows;

                var newRowset = new List<TModel>(oldRowset.Count);

                int lastSourceItemIndex = 0;
                // At equal Index an Add sorts before Update or Delete, because false orders before
                // true. The new row is therefore inserted ahead of the old row that the other
                // edits then replace or drop.
                foreach (var item in updates.OrderBy(item => item.Index).ThenBy(item => item.Action != EditRowAction.Add))
                {
                    // An edit without an Index throws ArgumentNullException naming updates. The
                    // whole update for this set is then lost, since RowSets is only written at the
                    // end.
                    int currentRowSetIndex = item.Index ?? throw new ArgumentNullException(nameof(updates));

                    // Copies unchanged old rows up to the edited position.
                    while (lastSourceItemIndex < item.Index)
                    {
                        newRowset.Add(oldRowset[lastSourceItemIndex]);
                        ++lastSourceItemIndex;
                    }

                    switch (item.Action)
                    {
                        case EditRowAction.Add:
                            newRowset.Add(item.Row);
                            // Add sets the cursor to the edited index, not past it, so the
                            // while loop above has already copied everything before it and the old
                            // row at that index is copied next.
                            lastSourceItemIndex = currentRowSetIndex;
                            break;
                        case EditRowAction.Update:
                            newRowset.Add(item.Row);
                            // Update adds the new row and then skips the source row at this index.
                            lastSourceItemIndex = currentRowSetIndex + 1;
                            break;
                        case EditRowAction.Delete:
                            lastSourceItemIndex = currentRowSetIndex + 1;
                            break;
                    }
                }

                // Old rows after the last edited position are copied unchanged.
                for (int idx = lastSourceItemIndex; idx < oldRowset.Count; idx++)
                {
                    newRowset.Add(oldRowset[idx]);
                }

                RowSets[rowSetIndex] = RowSets[rowSetIndex].WithRows(newRowset);
            }

            /// <summary>
            /// Adds rows as new sets, sorted by ModelComparer. Rows without a time become a new
            /// null-period set inserted at index 0.
            /// </summary>
            private bool AddNewRowSets(IEnumerable<TModel> rows, CancellationToken cancellationToken = default(CancellationToken))
            {
                bool changed = false;

                List<TModel> problemsList;
                IReadOnlyDictionary<DateTime, List<TModel>> grouped = GroupObjectValues(rows, out problemsList, cancellationToken);
                if (problemsList != null && problemsList.Any())
                {
                    var set = problemsList.AsParallel().OrderBy(item => item, ModelComparer).ToList();
                    RowSets.Insert(0, new RowSet(null, set));
                    changed = true;
                }

                foreach (var item in grouped)
                {
                    var set = BinarySearch(RowSets, 0, RowSets.Count - 1, item.Key);

                    if (set < 0)
                    {
                        var sortedRows = item.Value.AsParallel().OrderBy(row => row, ModelComparer).ToList();
                        RowSets.Insert(~set, new RowSet(item.Key, sortedRows));
                        changed = true;
                    }
                    else
                    {
                        // A group whose period already has a set is not merged. It throws, so
                        // every dated row passed in must belong to a period not yet present.
                        throw new Exception();
                    }
                }

                return changed;
            }

            /// <summary>
            /// Buckets rows by the start of their IndexInterval period and puts rows without a time
            /// into nullDateList, which is always assigned and non-null. Cancellation is checked
            /// only once before enumerating, and a cancelled call returns an empty dictionary.
            /// </summary>
            private IReadOnlyDictionary<DateTime, List<TModel>> GroupObjectValues(IEnumerable<TModel> source, out List<TModel> nullDateList, CancellationToken cancellationToken)
            {
                if (source == null)
                {
                    throw new ArgumentNullException(nameof(source));
                }

                // result for null date results
                nullDateList = new List<TModel>();

                // Interruptable flag
                if (cancellationToken.IsCancellationRequested)
                {
                    return new Dictionary<DateTime, List<TModel>>();
                }

                Dictionary<DateTime, List<TModel>> setsByDateStart;
                if (!string.IsNullOrEmpty(RowTimeDimensionKey))
                {
                    IObjectAccessor<TModel> timedimAccessor = IndexManager.Container.ObjectAccessor;

                    setsByDateStart = new Dictionary<DateTime, List<TModel>>(TimeDimensionIndexDictionaryCapacity);
                    foreach (var item in source)
                    {
                        // The row time is read through the container's object accessor using the
                        // configured time dimension key.
                        var timeVal = timedimAccessor.GetRowTime(item, RowTimeDimensionKey);
                        if (timeVal == null)
                        {
                            // all insights should have a time associated with each row
                            // there might be a case when this is not true - so place it in separate set
                            nullDateList.Add(item);
                            continue;
                        }

                        List<TModel> items;
                        // Rows whose times fall in the same period share one key, the period
                        // start.
                        var dateStart = timeVal.Value.IntervalStart(IndexInterval);

                        if (!setsByDateStart.TryGetValue(dateStart, out items))
                        {
                            items = new List<TModel>(IndexCollectionCapacity);
                            setsByDateStart.Add(dateStart, items);
                        }

                        items.Add(item);
                    }
                }
                else
                {
                    // Without a time dimension all rows form one set keyed by EmptyDateTimeMarker.
                    // No rows gives an empty read-only dictionary instead.
                    var setList = new List<TModel>(IndexCollectionCapacity);
                    setList.AddRange(source);
                    if (!setList.Any())
                    {
                        return Sequence.EmptyReadOnlyDictionary<DateTime, List<TModel>>();
                    }

                    setsByDateStart = new Dictionary<DateTime, List<TModel>>(1) { { EmptyDateTimeMarker, setList } };
                }

                if (Log.IsInfoEnabled())
                {
                    // The total is computed only when info logging is on, to avoid an extra pass
                    // over the groups otherwise.
                    var itemsCount = setsByDateStart.Aggregate(0, (acc, set) => acc + set.Value.Count);
                    Log.Print("Read values for index: {0} item(s) in {1} set(s)", itemsCount, setsByDateStart.Count);
                }

                return setsByDateStart;
            }

            /// <summary>
            /// Clears rows in range across the affected sets. The two edge sets are filtered row by
            /// row because they may be only partly covered, and the sets strictly between them are
            /// emptied. Example: affected (2, 5) filters sets 2 and 5 and empties sets 3 and 4.
            /// </summary>
            private void ClearAffectedSets(DateTimeRange range, IndexRange affected)
            {
                // Пеырод может содержать неуказанный левый или правый диапозон
                if (affected.Start != int.MinValue)
                {
                    ProcessRowClear(affected.Start, range);
                }

                if (affected.End != int.MaxValue)
                {
                    ProcessRowClear(affected.End, range);
                }

                // Pin start point
                int start = affected.Start == int.MinValue ? 0 : affected.Start + 1;

                // Clear affected data
                while (start < (affected.End == int.MaxValue ? RowSets.Count : affected.End))
                {
                    RowSets[start] = RowSets[start].WithRows(RowContainer<TModel>.EmptyModels);
                    ++start;
                }
            }

            /// <summary>
            /// Keeps only the rows of one set whose time falls outside range. Both bounds are
            /// inclusive, and an infinite side matches every time on that side.
            /// </summary>
            private void ProcessRowClear(int rowSetId, DateTimeRange range)
            {
                var accessor = IndexManager.Container.ObjectAccessor;

                var rows = RowSets[rowSetId].Rows;
                var newRows = new List<TModel>(rows.Count);
                for (int i = 0; i < rows.Count; i++)
                {
                    var timevalue = accessor.GetRowTime(rows[i]);
                    // Если выбранное время попадает в интервал - оно не добавляется в набор.
                    if ((range.IsLeftInfinity || timevalue >= range.Left) && (range.IsRightInfinity || timevalue <= range.Right))
                        continue;

                    newRows.Add(rows[i]);
                }

                // The set is replaced rather than changed in place, keeping its PeriodStart.
                RowSets[rowSetId] = RowSets[rowSetId].WithRows(newRows);
            }

            /// <summary>
            /// Empties every set but keeps them all in place with their PeriodStart values.
            /// </summary>
            private void ClearAllSets()
            {
                for (int i = 0; i < RowSets.Count; i++)
                {
                    RowSets[i] = RowSets[i].WithRows(RowContainer<TModel>.EmptyModels);
                }
            }

            /// <summary>
            /// Maps a time range to a span of row set indexes. int.MinValue marks an open start and
            /// int.MaxValue an open end, and null means no set is affected.
            /// </summary>
            private IndexRange? GetAffectedPeriod(DateTimeRange range)
            {
                int? leftIndex;
                int? rightIndex;
                if (range.Left == null)
                {
                    leftIndex = 0;
                }
                else
                {
                    var intervalStart = range.Left.Value.IntervalStart(IndexInterval);
                    // A negative search result is the complement of the insertion point, so -1
                    // means the period starts before every set.
                    leftIndex = BinarySearch(RowSets, 0, RowSets.Count - 1, intervalStart);
                    if (leftIndex == -1)
                    {
                        // The range starts before the first set, so the start is left open.
                        leftIndex = null;
                    }
                    else if (leftIndex < 0)
                    {
                        // For a missing period the first set after it becomes the start. Example:
                        // with sets at positions 0, 1 and 2, a period between sets 1 and 2 gives
                        // 2.
                        leftIndex = ~leftIndex;
                    }

                    // The start lies after the last set, so nothing is affected.
                    if (leftIndex == RowSets.Count)
                    {
                        return null;
                    }
                }

                if (range.Right == null)
                {
                    rightIndex = RowSets.Count - 1;
                }
                else
                {
                    var intervalEnd = range.Right.Value.IntervalEnd(IndexInterval);
                    rightIndex = BinarySearch(RowSets, 0, RowSets.Count - 1, intervalEnd);
                    if (rightIndex == -1)
                    {
                        return null;
                    }

                    if (rightIndex < 0)
                    {
                        // For a missing period the insertion point, meaning the first set after
                        // the end, becomes the end index.
                        rightIndex = ~rightIndex;
                    }

                    if (rightIndex == RowSets.Count)
                    {
                        rightIndex = null;
                    }
                }

                return new IndexRange(leftIndex ?? int.MinValue, rightIndex ?? int.MaxValue);
            }

            /// <summary>
            /// Widens both bounds to whole index periods: the left bound to its period start and
            /// the right bound to its period end. An open side stays open.
            /// </summary>
            public DateTimeRange PinInterval(DateTimeRange interval)
            {
                DateTime? start = interval.Left != null
                    ? interval.Left.Value.IntervalStart(IndexInterval)
                    : default(DateTime?);

                DateTime? end = interval.Right != null
                    ? interval.Right.Value.IntervalEnd(IndexInterval)
                    : default(DateTime?);
                return new DateTimeRange(start, end);
            }
        }

        /// <summary>
        /// One period's rows with the period's start, which is null for rows that have no time. It
        /// is changed only by creating a new instance through WithRows.
        /// </summary>
        internal sealed class RowSet
        {
            public RowSet(DateTime? start, IReadOnlyList<TModel> rows)
            {
                if (rows == null)
                {
                    throw new ArgumentNullException(nameof(rows));
                }

                PeriodStart = start;
                Rows = rows;
            }

            public DateTime? PeriodStart { get; private set; }
            public IReadOnlyList<TModel> Rows { get; private set; }

            /// <summary>
            /// Returns a new set for the same period so that the caller can swap it into RowSets.
            /// </summary>
            public RowSet WithRows(IReadOnlyList<TModel> rows)
            {
                return new RowSet(PeriodStart, rows);
            }
        }

        /// <summary>
        /// Holds the inputs of one calculation over the indexed container: the container, time
        /// intervals, filters, time dimension id, plan key and the find-rows-by-time flag.
        /// </summary>
        private sealed class CalculationContext
        {
            public RowContainer<TModel>.IndexedContainer IndexedContainer { get; set; }
            public IReadOnlyCollection<DateTimeRange> Intervals { get; set; }
            public RowContainerFilters<TModel> Filters { get; set; }
            public string RowTimeDimensionId { get; set; }
            public string PlanKey { get; set; }
            public bool IsFindRowsByTime { get; set; }
        }
    }
}
