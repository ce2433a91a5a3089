/*
 * Finds and combines row ranges for the row container. A range is an IndexInfo<int> that pairs a
 * row-set index (Value) with an inclusive row range. The filter helpers either scan rows through a
 * selector or use a per-dimension index, and they return runs of rows that qualify. The
 * intersection and difference helpers merge such range lists, and most of them assume the lists
 * are sorted by row set and then by start. The binary searches return the index they find, or the
 * bitwise complement of the insertion point. GetCalculationContext chooses the indexed container
 * for a plan, and RowUpdater exposes edit-row values through IDataRecord so the object accessor
 * can build models.
 */
#region
#region using

using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;

using Ixbedor.Insight.Node.Model;
using Ixbedor.Insight.Node.ModelBuilder;
using Ixbedor.Insight.Node.Services.Optimizations;

using IxbeDor.Insight.Common;
using IxbeDor.Insight.DataProcessing;
using IxbeDor.Insight.DBCore;

using Extensions = IxbeDor.Insight.Common.Extensions;
#endregion
#endregion
// ReSharper disable MethodSupportsCancellation
// ReSharper disable once CheckNamespace
namespace Ixbedor.Insight.Node.Services
{
    internal sealed partial class RowContainer<TModel>
    {
        /// <summary>
        /// A shared zero-length array of models, so no new empty array has to be allocated each
        /// time one is needed.
        /// </summary>
        private readonly static TModel[] EmptyModels = new TModel[0];
        /// <summary>
        /// Found by reflection at type initialisation: the public static GetSelector declared on
        /// this closed generic type, with the exact (ModelMetadata, string, OptimizationContext)
        /// parameter list. GetMethod yields null if no such overload exists.
        /// </summary>
        private readonly static MethodInfo GetSelectorMethod = typeof(RowContainer<TModel>).GetMethod("GetSelector", BindingFlags.Static | BindingFlags.Public | BindingFlags.DeclaredOnly, null, new[] { typeof(ModelMetadata), typeof(string), typeof(OptimizationContext) }, null);
        /// <summary>
        /// The first non-public instance method named FindRowsByDimension declared on this type.
        /// First throws if there is none, and because this is a static initialiser that failure
        /// surfaces when the type is first used.
        /// </summary>
        private readonly static MethodInfo FindRowsMethod = typeof(RowContainer<TModel>).GetMethods(BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly).First(item => item.Name == "FindRowsByDimension");
        /// <summary>
        /// DateTime.MinValue serves as the marker for an empty date-time value.
        /// </summary>
        private readonly static DateTime EmptyDateTimeMarker = DateTime.MinValue;
        
        /// <summary>
        /// Returns the finder delegate that GetDimensionFinder builds for this container and the
        /// given field. The delegate takes an indexed container, input ranges, filter values and a
        /// log writer, and it yields the ranges that remain.
        /// </summary>
        private Func<IndexedContainer, IEnumerable<IndexInfo<int>>, ICollection<FilterValue>, LogWriter, IEnumerable<IndexInfo<int>>> GetFieldDimensionFinder(FieldModelMetadata item)
        {
            return GetDimensionFinder(this, item);
        }

        

        /// <summary>
        /// Scans every row of every input range and reads its dimension value with the selector. It
        /// emits maximal runs of consecutive rows whose value is in the requested set. Example:
        /// rows 0..5 of row set 2 hold a,b,b,c,b,d and values are {b}. The run opens at 1 and
        /// closes at row 3, giving (2,1..2). It opens again at 4 and closes at row 5, giving
        /// (2,4..4). The output keeps the order of the input ranges.
        /// </summary>
        private IList<IndexInfo<int>> FindRowsCoreUnindexedEquals<TDimension>(IndexedContainer indexedContainer, Func<TModel, TDimension> selector, string dimensionId, IEnumerable<IndexInfo<int>> ranges, IEnumerable<TDimension> values, IEqualityComparer<TDimension> comparer)
        {
            if (selector == null)
            {
                throw new ArgumentNullException(nameof(selector));
            }
            if (dimensionId == null)
            {
                throw new ArgumentNullException(nameof(dimensionId));
            }
            if (ranges == null)
            {
                throw new ArgumentNullException(nameof(ranges));
            }
            if (values == null)
            {
                throw new ArgumentNullException(nameof(values));
            }
            List<IndexInfo<int>> answer = new List<IndexInfo<int>>();
            // The set applies the given comparer, so duplicate values collapse and membership
            // follows that comparer's equality.
            var set = new HashSet<TDimension>(values, comparer);
            foreach (IndexInfo<int> range in ranges)
            {
                int? intervalStart = null;

                // Range ends are inclusive, so the loop visits End as well.
                for (int i = range.Range.Start; i <= range.Range.End; ++i)
                {
                    var val = selector(indexedContainer.RowSets[range.Value].Rows[i]);

                    // A run opens only on a matching row when no run is open. The check below can
                    // therefore close a run only on a later row, never on the one that opened it.
                    if (!intervalStart.HasValue && set.Contains(val))
                    {
                        intervalStart = i;
                    }

                    // The first non-matching row after a run ends that run at the previous row.
                    if (intervalStart.HasValue && !set.Contains(val))
                    {
                        answer.Add(IndexInfo.Create(range.Value, intervalStart.Value, i - 1));
                        intervalStart = null;
                    }

                }

                // A run still open when the range ends stops at the range's last row.
                if (intervalStart.HasValue)
                {
                    answer.Add(IndexInfo.Create(range.Value, intervalStart.Value, range.Range.End));
                }
            }

            return answer;
        }

        /// <summary>
        /// Removes from the input ranges every row whose dimension value is one of the excluded
        /// values, using the prebuilt index instead of reading rows. The mapping array holds one
        /// entry per distinct value. Its Range points into the dimension's index set, whose entries
        /// give the row-set and row ranges holding that value. Excluded values that are not in the
        /// index leave the ranges untouched.
        /// </summary>
        private IEnumerable<IndexInfo<int>> FindRowsCoreByIndexNotEquals<TDimension>(IndexedContainer indexedContainer, string dimensionId, IEnumerable<IndexInfo<int>> ranges, HashSet<TDimension> values)
        {
            if (indexedContainer == null)
            {
                throw new ArgumentNullException(nameof(indexedContainer));
            }
            if (dimensionId == null)
            {
                throw new ArgumentNullException(nameof(dimensionId));
            }
            if (ranges == null)
            {
                throw new ArgumentNullException(nameof(ranges));
            }
            if (values == null)
            {
                throw new ArgumentNullException(nameof(values));
            }
            // The cast requires the mapping stored for this dimension to be an
            // IndexInfo<TDimension> array. The binary search below requires that array to be
            // ordered by Value under the same comparer.
            var indexInfos = (IndexInfo<TDimension>[])indexedContainer.DimensionIndexSetMappings[dimensionId];
            // An empty index means no row carries any value, so nothing is excluded and the input
            // comes back as it was.
            if (indexInfos.Length == 0)
            {
                return ranges;
            }
            var dimensionIndexSet = indexedContainer.DimensionIndexSets[dimensionId];
            // The ranges are materialised because they are walked once for each excluded value and
            // also copied into the starting result.
            var source = ranges as IList<IndexInfo<int>> ?? ranges.ToList();
            // The results start as all input rows, and every overlapping index entry then cuts its
            // rows out.
            List<IndexInfo<int>> results = new List<IndexInfo<int>>(source);
            // This comparer must order values exactly as the mapping array is sorted, or values
            // present in the index will not be found.
            System.Collections.Generic.IComparer<TDimension> comparer = GetComparer<TDimension>(Metadata, dimensionId);
            foreach (var value in values)
            {
                var index = BinarySearch(indexInfos, 0, indexInfos.Length - 1, value, comparer);
                if (index >= 0)
                {
                    var indexInfo = indexInfos[index];
                    foreach (IndexInfo<int> range in source)
                    {
                        for (int i = indexInfo.Range.Start; i <= indexInfo.Range.End; i++)
                        {
                            // One index entry: a row set and a row range where the current
                            // excluded value occurs.
                            IndexInfo<int> originalIndexInfo = dimensionIndexSet[i];
                            if (originalIndexInfo.Value == range.Value)
                            {
                                int start = originalIndexInfo.Range.Start;
                                IndexRange currentRange = range.Range;
                                // The entry is in the same row set and overlaps the current range.
                                // Its whole row range is subtracted from all results of that row
                                // set, and the continue skips the stop checks for this entry.
                                if (start <= currentRange.End && range.Range.Start <= originalIndexInfo.Range.End)
                                {
                                    results = TrimRanges(results, originalIndexInfo);
                                    continue;
                                }
                            }
                            // The stop checks assume the index entries for a value are ordered by
                            // row set and then by start. Once an entry lies past the current
                            // range, no later entry can overlap it.
                            if (originalIndexInfo.Value > range.Value)
                            {
                                break;
                            }
                            if (originalIndexInfo.Value == range.Value && originalIndexInfo.Range.Start > range.Range.End)
                            {
                                break;
                            }
                        }
                    }
                }

            }
            return results;
        }

        /// <summary>
        /// Subtracts one row-set range from a list of ranges and returns a new list. Ranges in
        /// other row sets are copied as they are. Ranges in the same row set are replaced by the
        /// zero, one or two pieces that GetDiversity leaves. Example: [10,20] trimmed by [13,15]
        /// becomes [10,12] and [16,20]. Trimmed by [5,25] it disappears, and trimmed by [30,40] it
        /// is kept whole.
        /// </summary>
        private List<IndexInfo<int>> TrimRanges(List<IndexInfo<int>> ranges, IndexInfo<int> rangeToTrim)
        {
            if (ranges == null)
            {
                throw new ArgumentNullException(nameof(ranges));
            }
            List<IndexInfo<int>> result = new List<IndexInfo<int>>();
            foreach (IndexInfo<int> indexInfo in ranges)
            {
                if (rangeToTrim.Value != indexInfo.Value)
                {
                    result.Add(indexInfo);
                }
                else
                {
                    foreach (var source in GetDiversity(indexInfo.Range.Start, indexInfo.Range.End, rangeToTrim.Range.Start, rangeToTrim.Range.End))
                    {
                        result.Add(new IndexInfo<int>(indexInfo.Value, source.Start, source.End));
                    }

                }
            }
            return result;
        }

        /// <summary>
        /// The complement of FindRowsCoreUnindexedEquals. It reads each row through the selector
        /// and emits maximal runs of rows whose value is not in the set. Example: values a,b,b,c
        /// over rows 0..3 with {b} excluded give runs 0..0 and 3..3.
        /// </summary>
        private IEnumerable<IndexInfo<int>> FindRowsCoreUnindexedNotEquals<TDimension>(IList<RowSet> rowSets, Func<TModel, TDimension> selector, string dimensionId, IEnumerable<IndexInfo<int>> ranges, HashSet<TDimension> values, IEqualityComparer<TDimension> comparer)
        {
            if (rowSets == null)
            {
                throw new ArgumentNullException(nameof(rowSets));
            }
            if (selector == null)
            {
                throw new ArgumentNullException(nameof(selector));
            }
            if (dimensionId == null)
            {
                throw new ArgumentNullException(nameof(dimensionId));
            }
            if (ranges == null)
            {
                throw new ArgumentNullException(nameof(ranges));
            }
            if (values == null)
            {
                throw new ArgumentNullException(nameof(values));
            }
            List<IndexInfo<int>> results = new List<IndexInfo<int>>();
            // The set is rebuilt with the supplied comparer, so membership follows that comparer
            // rather than whichever comparer the incoming set was built with.
            var set = new HashSet<TDimension>(values, comparer);
            foreach (IndexInfo<int> range in ranges)
            {
                int? intervalStart = null;
                for (int i = range.Range.Start; i <= range.Range.End; i++)
                {
                    var value = selector(rowSets[range.Value].Rows[i]);
                    if (!intervalStart.HasValue && !set.Contains(value))
                    {
                        intervalStart = i;
                    }
                    if (intervalStart.HasValue && set.Contains(value))
                    {
                        results.Add(new IndexInfo<int>(range.Value, new IndexRange(intervalStart.Value, i - 1)));
                        intervalStart = null;
                    }
                }
                if (intervalStart.HasValue)
                {
                    results.Add(new IndexInfo<int>(range.Value, new IndexRange(intervalStart.Value, range.Range.End)));
                }
            }

            return results;
        }

        /// <summary>
        /// Evaluates general filters row by row and emits maximal runs of rows that satisfy every
        /// filter. When a transformation is given, each dimension value is mapped back through
        /// GetBack before testing, so filters see the original value type rather than the stored
        /// dimension value.
        /// </summary>
        private IList<IndexInfo<int>> FindRowsSlow<TDimension, TValue>(
            IList<RowSet> rowSets,
            Func<TModel, TDimension> selector,
            IEnumerable<IndexInfo<int>> ranges,
            IList<FilterValue> filters,
            IValueTransformation<TValue, TDimension> transformation = null)
        {
            if (selector == null)
            {
                throw new ArgumentNullException(nameof(selector));
            }
            if (ranges == null)
            {
                throw new ArgumentNullException(nameof(ranges));
            }
            if (filters == null)
            {
                throw new ArgumentNullException(nameof(filters));
            }
            var result = new List<IndexInfo<int>>();
            foreach (IndexInfo<int> range in ranges)
            {
                int? intervalStart = null;
                for (int i = range.Range.Start; i <= range.Range.End; i++)
                {
                    var value = selector(rowSets[range.Value].Rows[i]);
                    object convertedValue = transformation != null ? transformation.GetBack(value) : value;
                    // All is true for an empty filter list, so with no filters every row qualifies
                    // and each input range comes back whole. Filters are tested with
                    // EDatabaseType.Unknown_Database.
                    bool found = filters.All(item => item.IsSatisfy(convertedValue, EDatabaseType.Unknown_Database));
                    if (!intervalStart.HasValue && found)
                    {
                        intervalStart = i;
                    }
                    if (intervalStart.HasValue && !found)
                    {
                        result.Add(new IndexInfo<int>(range.Value, new IndexRange(intervalStart.Value, i - 1)));
                        intervalStart = null;
                    }
                }
                if (intervalStart.HasValue)
                {
                    result.Add(new IndexInfo<int>(range.Value, new IndexRange(intervalStart.Value, range.Range.End)));
                }
            }

            return result;
        }

        /// <summary>
        /// Returns from max(start1, start2) to min(end1, end2), computed on offsets from the
        /// smaller start and then shifted back. Example: (5,10) and (8,20) shift by 5 to (0,5) and
        /// (3,15), giving (3,5) and then (8,10). Overlap is not checked, so disjoint inputs give a
        /// range with start after end. Callers test for overlap first.
        /// </summary>
        internal static IndexRange GetIntersection(int start1, int end1, int start2, int end2)
        {
            int tmp = start1 > start2 ? start2 : start1;
            start1 -= tmp;
            start2 -= tmp;
            end1 -= tmp;
            end2 -= tmp;
            int start = start1 > start2 ? start1 : start2;
            int end = end1 > end2 ? end2 : end1;
            return new IndexRange(start + tmp, end + tmp);
        }

        /// <summary>
        /// Ranges that only touch count as overlapping, because both ends are inclusive. (1,5) and
        /// (5,9) give the single index (5,5). Disjoint ranges return false together with
        /// IndexRange.Empty.
        /// </summary>
        internal static bool TryGetIntersection(int start1, int end1, int start2, int end2, out IndexRange intersection)
        {
            if (start1 > end2 || start2 > end1)
            {
                intersection = IndexRange.Empty;
                return false;
            }
            intersection = GetIntersection(start1, end1, start2, end2);
            return true;
        }

        /// <summary>
        /// The null checks run in this non-iterator method, so bad arguments throw at the call. If
        /// they were inside the iterator, they would not run until enumeration began.
        /// </summary>
        internal static IEnumerable<IndexInfo<int>> GetIntersectionFragmented(IList<IndexInfo<int>> fragmentedList, IList<IndexInfo<int>> sortedList)
        {
            if (fragmentedList == null)
            {
                throw new ArgumentNullException(nameof(fragmentedList));
            }
            if (sortedList == null)
            {
                throw new ArgumentNullException(nameof(sortedList));
            }
            return GetIntersectionFragmentedEnumerator(fragmentedList, sortedList);
        }

        /// <summary>
        /// Splits fragmentedList into maximal runs that are ascending by row set and then by start.
        /// Each run is intersected separately with the whole sortedList. Example:
        /// (0,5-9),(1,0-3),(0,2-4) breaks at the third item, giving runs [0..1] and [2]. The output
        /// is the concatenation of each run's intersections, so it is not sorted as a whole.
        /// </summary>
        private static IEnumerable<IndexInfo<int>> GetIntersectionFragmentedEnumerator(IList<IndexInfo<int>> fragmentedList, IList<IndexInfo<int>> sortedList)
        {
            int lastSortedStart = 0;
            for (int i = 1; i < fragmentedList.Count; i++)
            {
                var previousItem = fragmentedList[i - 1];
                var currentItem = fragmentedList[i];
                // fragmentedList[i] is currentItem. A drop in row set, or in start within the same
                // row set, ends the current sorted run.
                if (previousItem.Value > currentItem.Value ||
                    (previousItem.Value == fragmentedList[i].Value && previousItem.Range.Start > currentItem.Range.Start))
                {
                    var sortedSegment = CreateListSegment(fragmentedList, lastSortedStart, i - lastSortedStart);
                    foreach (IndexInfo<int> intersection in GetIntersection(sortedSegment, sortedList))
                    {
                        yield return intersection;
                    }
                    lastSortedStart = i;
                }
            }
            // The last run, from the most recent break to the end of the list, is intersected
            // after the loop.
            var lastListSegment = CreateListSegment(fragmentedList, lastSortedStart, fragmentedList.Count - lastSortedStart);
            foreach (IndexInfo<int> intersection in GetIntersection(lastListSegment, sortedList))
            {
                yield return intersection;
            }
        }

        private static ListSegment<T> CreateListSegment<T>(IList<T> source, int offset, int length)
        {
            return new ListSegment<T>(source, offset, length);
        }

        /// <summary>
        /// Intersects two range lists that are both ordered by row set and then by start, using a
        /// single merge pass. The null checks run eagerly here for the same reason as in
        /// GetIntersectionFragmented.
        /// </summary>
        internal static IEnumerable<IndexInfo<int>> GetIntersection<TEnumerable1, TEnumerable2>(TEnumerable1 left, TEnumerable2 right)
            where TEnumerable1 : IEnumerable<IndexInfo<int>>
            where TEnumerable2 : IEnumerable<IndexInfo<int>>
        {
            if (left == null)
            {
                throw new ArgumentNullException(nameof(left));
            }
            if (right == null)
            {
                throw new ArgumentNullException(nameof(right));
            }
            return GetIntersectionEnumerator(left, right);
        }
        /// <summary>
        /// For each right item, the binary search uses CompareIndexInfo to find the left item
        /// containing the right item's start. Failing that, it takes the insertion point, which is
        /// the first left item starting after it. The loop then emits overlaps with consecutive
        /// left items. Example: left (0,0-4),(0,6-10) and right (0,3-7) give (0,3-4) and (0,6-7).
        /// This assumes left is sorted by row set and start, with no overlaps inside a row set.
        /// </summary>
        internal static IEnumerable<IndexInfo<int>> GetListIntersection(IList<IndexInfo<int>> left, IList<IndexInfo<int>> right)
        {
            foreach (var rightItem in right)
            {
                int index = BinarySearch(left, 0, left.Count - 1, rightItem);
                if (index < 0)
                {
                    index = ~index;
                }
                // Every left item precedes this right item, so it has nothing to intersect.
                if (index >= left.Count)
                {
                    continue;
                }
                var leftItem = left[index];
                while (leftItem.Value == rightItem.Value && leftItem.Range.End >= rightItem.Range.Start && rightItem.Range.End >= leftItem.Range.Start)
                {
                    int start = Math.Max(leftItem.Range.Start, rightItem.Range.Start);
                    int end = Math.Min(leftItem.Range.End, rightItem.Range.End);
                    yield return new IndexInfo<int>(leftItem.Value, new IndexRange(start, end));
                    if (++index >= left.Count)
                    {
                        break;
                    }
                    leftItem = left[index];
                }
            }
        }
        /// <summary>
        /// A merge join over two lists sorted by row set and start. For each left item it skips
        /// right items lying wholly before it, then emits the overlap with each following right
        /// item. Example: left (0,0-9) and right (0,2-3),(0,5-6),(0,12-13) give (0,2-3) and
        /// (0,5-6). Either list being empty yields nothing.
        /// </summary>
        private static IEnumerable<IndexInfo<int>> GetIntersectionEnumerator<TEnumerable1, TEnumerable2>(TEnumerable1 left, TEnumerable2 right)
            where TEnumerable1 : IEnumerable<IndexInfo<int>>
            where TEnumerable2 : IEnumerable<IndexInfo<int>>
        {
            using (var leftEnumerator = left.GetEnumerator())
            using (var rightEnumerator = new StepBackEnumerator<IndexInfo<int>>(right.GetEnumerator()))
            {
                if (!leftEnumerator.MoveNext() || !rightEnumerator.MoveNext())
                {
                    yield break;
                }
                do
                {
                    var leftItem = leftEnumerator.Current;
                    var rightItem = rightEnumerator.Current;
                    // The left item lies wholly before the current right item. The continue in
                    // this do-while goes to the loop condition, which advances only the left side.
                    if (leftItem.Value < rightItem.Value || (leftItem.Value == rightItem.Value && leftItem.Range.End < rightItem.Range.Start))
                    {
                        continue;
                    }
                    // Right items wholly before this left item can overlap no later left item
                    // either, so they are skipped for good. Running out of right items ends the
                    // whole intersection.
                    while (leftItem.Value > rightItem.Value || (leftItem.Value == rightItem.Value && leftItem.Range.Start > rightItem.Range.End))
                    {
                        if (!rightEnumerator.MoveNext())
                        {
                            yield break;
                        }
                        rightItem = rightEnumerator.Current;
                    }
                    while (leftItem.Value == rightItem.Value && leftItem.Range.End >= rightItem.Range.Start && rightItem.Range.End >= leftItem.Range.Start)
                    {
                        int start = Math.Max(leftItem.Range.Start, rightItem.Range.Start);
                        int end = Math.Min(leftItem.Range.End, rightItem.Range.End);
                        yield return new IndexInfo<int>(leftItem.Value, new IndexRange(start, end));
                        if (!rightEnumerator.MoveNext())
                        {
                            break;
                        }
                        rightItem = rightEnumerator.Current;
                    }
                    // Stepping back one right item means the next left item is compared again
                    // starting from the last right item already passed. This matters because one
                    // right range can overlap several consecutive left ranges.
                    rightEnumerator.MoveBack();
                } while (leftEnumerator.MoveNext());
            }
        }

        /// <summary>
        /// Returns the parts of [rangeStart, rangeEnd] not covered by [valStart, valEnd]. This is
        /// zero, one or two ranges, in ascending order. Example: [10,20] minus [13,15] gives
        /// [10,12] and [16,20]. Minus [5,15] it gives [16,20], minus [5,25] nothing, and minus
        /// disjoint [30,40] the whole [10,20].
        /// </summary>
        internal static IEnumerable<IndexRange> GetDiversity(int rangeStart, int rangeEnd, int valStart, int valEnd)
        {
            if (rangeStart > valEnd || valStart > rangeEnd)
            {
                return Sequence.Single(new IndexRange(rangeStart, rangeEnd));
            }
            var intersection = GetIntersection(rangeStart, rangeEnd, valStart, valEnd);
            var result = new List<IndexRange>(2);
            if (intersection.Start > rangeStart)
            {
                result.Add(new IndexRange(rangeStart, intersection.Start - 1));
            }
            if (intersection.End < rangeEnd)
            {
                result.Add(new IndexRange(intersection.End + 1, rangeEnd));
            }
            return result;
        }

        /// <summary>
        /// Searches row sets by PeriodStart, so the list must be in ascending PeriodStart order. It
        /// returns the index of an exact match, or the bitwise complement of the insertion point,
        /// which is negative. That is the same convention as Array.BinarySearch.
        /// </summary>
        private static int BinarySearch(IList<RowSet> list, int low, int high, DateTime value)
        {
            if (list == null)
            {
                throw new ArgumentNullException(nameof(list));
            }
            while (low <= high)
            {
                int index = (low + high) / 2;
                var time = list[index].PeriodStart;
                if (time < value)
                {
                    low = index + 1;
                }
                else if (time > value)
                {
                    high = index - 1;
                }
                else
                {
                    return index;
                }
            }
            return ~low;
        }

        /// <summary>
        /// Searches index entries by Value with the given comparer over the inclusive bounds
        /// low..high. An exact match returns its index, and a miss returns ~insertion point.
        /// </summary>
        private static int BinarySearch<TDimension>(IndexInfo<TDimension>[] array, int low, int high, TDimension value, IComparer<TDimension> comparer)
        {
            if (array == null)
            {
                throw new ArgumentNullException(nameof(array));
            }
            if (comparer == null)
            {
                throw new ArgumentNullException(nameof(comparer));
            }
            while (low <= high)
            {
                int index = (low + high) / 2;
                var item = array[index].Value;
                int result = comparer.Compare(item, value);
                if (result < 0)
                {
                    low = index + 1;
                }
                else if (result > 0)
                {
                    high = index - 1;
                }
                else
                {
                    return index;
                }
            }
            return ~low;
        }
      
        /// <summary>
        /// The comparison counts a list item as equal when the sought item's start lies within it.
        /// A hit is therefore a range containing that start, not necessarily an identical range.
        /// </summary>
        private static int BinarySearch(IList<IndexInfo<int>> list, int low, int high, IndexInfo<int> value)
        {
            if (list == null)
            {
                throw new ArgumentNullException(nameof(list));
            }
            while (low <= high)
            {
                int index = (low + high) / 2;
                var item = list[index];
                int result = CompareIndexInfo(item, value);
                if (result < 0)
                {
                    low = index + 1;
                }
                else if (result > 0)
                {
                    high = index - 1;
                }
                else
                {
                    return index;
                }
            }
            return ~low;
        }

        /// <summary>
        /// Searches the whole model list with the comparer, which must reflect the list's sort
        /// order. It returns the index on a match, or ~insertion point.
        /// </summary>
        private static int BinarySearch(IReadOnlyList<TModel> list, TModel value, IComparer<TModel> comparer)
        {
            if (list == null)
            {
                throw new ArgumentNullException(nameof(list));
            }
            int low = 0;
            int high = list.Count - 1;
            while (low <= high)
            {
                int index = (low + high) / 2;
                var item = list[index];
                int result = comparer.Compare(item, value);
                if (result < 0)
                {
                    low = index + 1;
                }
                else if (result > 0)
                {
                    high = index - 1;
                }
                else
                {
                    return index;
                }
            }
            return ~low;
        }

        /// <summary>
        /// Orders by row set first. Within one row set it tests where right.Start falls relative to
        /// left: 1 if before left starts, 0 if inside left, -1 if after left ends. Example with
        /// left (2,10-20): right (2,5-8) gives 1, (2,15-30) gives 0 and (2,25-26) gives -1. It is
        /// not a symmetric comparison.
        /// </summary>
        private static int CompareIndexInfo(IndexInfo<int> left, IndexInfo<int> right)
        {
            int valueCompareResult = left.Value.CompareTo(right.Value);
            if (valueCompareResult != 0)
            {
                return valueCompareResult;
            }
            if (right.Range.Start < left.Range.Start)
            {
                return 1;
            }
            if (right.Range.Start <= left.Range.End)
            {
                return 0;
            }
            return -1;
        }

        /// <summary>
        /// Builds the context for a calculation. It chooses the plan's indexed container,
        /// preferring one indexed by the row time dimension, and makes sure time intervals can
        /// still be applied when only a plain container matches. The row time id is the explicit
        /// argument, else the key of the metadata's RowTime, else null.
        /// </summary>
        private CalculationContext GetCalculationContext(IEnumerable<DateTimeRange> intervals, RowContainerFilters<TModel> filters, string planKey = null, string rowTimeDimensionId = null)
        {
            if (intervals == null)
            {
                throw new ArgumentNullException(nameof(intervals));
            }
            if (filters == null)
            {
                throw new ArgumentNullException(nameof(filters));
            }

            if (planKey == null)
            {
                planKey = DefaultPlan.Key;
            }
            // The intervals are materialised once because they are tested with All, filtered and
            // stored in the context.
            IReadOnlyCollection<DateTimeRange> infiniteIntervals = intervals.ToReadOnlyList();
            string rowTimeId = rowTimeDimensionId ?? (Metadata.RowTime != null ? Metadata.RowTime.Metadata.Key : null);
            bool isFindRowsByTime = rowTimeId != null;
            // With a matching time-indexed container, rows are later found by time only when a row
            // time id exists.
            IndexedContainer container = IndManager.GetMatchedIndexedContainer(planKey, rowTimeId);
            if (container == null)
            {
                isFindRowsByTime = false;
                container = IndManager.GetMatchedIndexedContainer(planKey);
                if (container == null)
                {
                    throw new Exception("Unable to find requested container plan");
                }
                // The fallback container cannot locate rows by time. If every interval is finite,
                // they become an OR filter on the row time dimension instead, skipping empty
                // intervals. The intervals are then replaced by RowContainer.InfinityRange. All is
                // true for no intervals, so that case takes this path too. If any interval is
                // infinite, the filters and intervals are left unchanged.
                if (rowTimeId != null)
                {
                    if (infiniteIntervals.All(interval => !interval.IsInfinity))
                    {
                        var mergedFilter = FilterValue.Or(infiniteIntervals.Where(interval => !interval.IsEmpty).Select(IntervalToFilterValue));
                        // The simple filters, keyed by dimension with several values each, are
                        // flattened into key/value pairs. The merged time filter is appended, and
                        // ProcessFilters is carried over as it was.
                        filters = RowContainerFilters<TModel>.Create(filters.SimpleFilters.SelectMany(item => item.Value.Select(val => Pair.Create(item.Key, val))).Concat(Pair.Create(rowTimeId, mergedFilter)), filters.ProcessFilters);
                        infiniteIntervals = RowContainer.InfinityRange;
                    }
                }
            }

            return new CalculationContext
            {
                IndexedContainer = container,
                Intervals = infiniteIntervals,
                Filters = filters,
                PlanKey = planKey,
                RowTimeDimensionId = rowTimeId,
                IsFindRowsByTime = isFindRowsByTime
            };
        }
        /// <summary>
        /// Only Right set gives LessThan(Right), and both ends set gives Range(Left, Right).
        /// Without Right it gives GreaterThanOrEqual(Left), or from DateTime.MinValue when Left is
        /// also missing.
        /// </summary>
        private static FilterValue IntervalToFilterValue(DateTimeRange interval)
        {
            if (interval.Right != null)
            {
                if (interval.Left == null)
                {
                    return FilterValue.LessThan(interval.Right);
                }
                return FilterValue.Range(interval.Left.Value, interval.Right.Value);
            }
            return FilterValue.GreaterThanOrEqual(interval.Left ?? DateTime.MinValue);
        }
        
        private partial class RowUpdater
        {
            /// <summary>
            /// Captures the container's object accessor and field metadata once, so every record
            /// built by this updater reads the same field layout.
            /// </summary>
            public RowUpdater(RowContainer<TModel> container)
            {
                if (container == null)
                {
                    throw new ArgumentNullException(nameof(container));
                }
                ObjectAccessor = container.ObjectAccessor;
                Fields = container.Metadata.Fields;
            }
            private IObjectAccessor<TModel> ObjectAccessor { get; }
            private FieldModelMetadataCollection Fields { get; }
            /// <summary>
            /// Wraps the edit row's values, which must actually be a ReadOnlyOrderedDictionary or
            /// the cast throws, in a record with no source model. The accessor's ReadRow then
            /// builds the model from that record.
            /// </summary>
            public TModel CreateNew(EditRow editRow)
            {
                if (editRow == null)
                {
                    throw new ArgumentNullException(nameof(editRow));
                }
                var record = new DataRecord(this, (ReadOnlyOrderedDictionary<string, object>)editRow.Values);
                return ObjectAccessor.ReadRow(record);
            }
            /// <summary>
            /// Same as CreateNew, but the record also carries the existing model, so the record's
            /// field values can draw on it alongside the edited values.
            /// </summary>
            public TModel UpdateExisting(EditRow editRow, TModel source)
            {
                if (editRow == null)
                {
                    throw new ArgumentNullException(nameof(editRow));
                }
                if (source == null)
                {
                    throw new ArgumentNullException(nameof(source));
                }
                var record = new DataRecord(this, (ReadOnlyOrderedDictionary<string, object>)editRow.Values, source);
                
                return ObjectAccessor.ReadRow(record);
            }
            /// <summary>
            /// Rejects any field ordinal outside 0..Fields.Count-1 with IndexOutOfRangeException
            /// before indexing the collection.
            /// </summary>
            private FieldModelMetadata GetField(int i)
            {
                if (i < 0 || i >= Fields.Count)
                {
                    throw new IndexOutOfRangeException();
                }
                return Fields[i];
            }
            private partial class DataRecord : IDataRecord
            {
                /// <summary>
                /// Exposes one edit as an IDataRecord. Source is default(TModel) when a new row is
                /// being created. FieldCount is fixed from the updater's field list at
                /// construction.
                /// </summary>
                public DataRecord(RowUpdater updater, ReadOnlyOrderedDictionary<string, object> newValues, TModel source = default(TModel))
                {
                    if (updater == null)
                    {
                        throw new ArgumentNullException(nameof(updater));
                    }
                    if (newValues == null)
                    {
                        throw new ArgumentNullException(nameof(newValues));
                    }
                    Updater = updater;
                    NewValues = newValues;
                    Source = source;
                    FieldCount = updater.Fields.Count;
                }
                private RowUpdater Updater { get; }
                private ReadOnlyOrderedDictionary<string, object> NewValues { get; }
                private TModel Source { get; }
                public string GetName(int i)
                {
                    return Updater.GetField(i).Metadata.Key;
                }
                public string GetDataTypeName(int i)
                {
                    // Type.ToString gives the runtime type's full name, for example System.Int32.
                    return Updater.GetField(i).Metadata.Type.GetRuntimeType().ToString();
                }
                public Type GetFieldType(int i)
                {
                    return Updater.GetField(i).Metadata.Type.GetRuntimeType();
                }
                /// <summary>
                /// The value comes from GetFieldValue for the field at that ordinal.
                /// </summary>
                public object GetValue(int i)
                {
                    var field = Updater.GetField(i);
                    return GetFieldValue(field);
                }
                /// <summary>
                /// Each value is written at the field's own Index rather than at its loop position,
                /// so the caller's array must cover every field index. The return is always
                /// FieldCount.
                /// </summary>
                public int GetValues(object[] values)
                {
                    foreach (var field in Updater.Fields)
                    {
                        values[field.Index] = GetFieldValue(field);
                    }
                    return FieldCount;
                }
            }
        }
    }
}
