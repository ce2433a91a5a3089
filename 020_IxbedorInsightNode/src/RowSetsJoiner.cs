/*
 * Joins two row sets into one according to a join type and a join condition plan, and flattens
 * result rows into plain value collections. Join checks its arguments and sends inner joins to
 * InnerJoin and every outer or full variant to OutherJoin. Each of these uses DoHashJoin when
 * NodeConfiguration.UseHashJoin is set and the plan provides hashing, and otherwise a nested loop
 * that calls LeftFitsRight on each pair. DoHashJoin indexes the smaller side in the private Lookup
 * and probes it with each row of the larger side. Result rows always hold the left row's items
 * followed by the right row's, with EmptyRow padding for an unmatched side.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using IxbeDor.Insight.Common;
using IxbeDor.Insight.DataDefs;
using IxbeDor.Insight.DataProcessing;
using IxbeDor.Insight.DBCore.SQLLayer;

namespace Ixbedor.Insight.Node
{
    internal static class RowSetsJoiner
    {
        /// <summary>
        /// Builds one ItemCollection per row, holding the row's drill-down values followed by its
        /// Values, so an input with two drill-downs and three values yields five items. The rows
        /// come out in input order.
        /// </summary>
        public static IList<ItemCollection<object>> ExtractValues(IEnumerable<ResultRow> rows)
        {
            if (rows == null)
                throw new ArgumentNullException(nameof(rows));

            return rows.Select(row => new {row, drillDowns = row.DrillDowns.Select(item => item.Value)})
                       .Select(a => new {a.row, a.drillDowns, values = a.row.Values.Select(item => item.Value)})
                       .Select(a => a.drillDowns.Concat(a.values).ToItemCollection<object>())
                       .ToList();
        }

        /// <summary>
        /// Throws on a null first, second or comparer. The result comes from InnerJoin or
        /// OutherJoin, and the call is wrapped in a stopwatch scope on the log.
        /// </summary>
        public static RowSetsPart<TSource, TColumn> Join<TSource, TColumn>(RowSetsPart<TSource, TColumn> first, RowSetsPart<TSource, TColumn> second,
                                                                           JoinConditionPlan<RowSetsPartRow<TSource, TColumn>, RowSetsPartRow<TSource, TColumn>> comparer,
                                                                           EJoinType joinType, LogWriter log = null)
        {
            if (first == null) throw new ArgumentNullException(nameof(first));
            if (second == null) throw new ArgumentNullException(nameof(second));
            if (comparer == null) throw new ArgumentNullException(nameof(comparer));

            using (log.StartStopwatch($"RowSetsJoiner::RowSetsPart(joinType = {joinType})"))
                switch (joinType)
                {
                    case EJoinType.Inner:
                        return InnerJoin(first, second, comparer);
                    // All five non-inner types share OutherJoin, which tells them apart by
                    // joinType.
                    case EJoinType.Left:
                    case EJoinType.Right:
                    case EJoinType.LeftOuter:
                    case EJoinType.RightOuter:
                    case EJoinType.FullJoin:
                        return OutherJoin(first, second, comparer, joinType);
                    default:
                        // Any EJoinType value not listed above is rejected.
                        throw new ArgumentOutOfRangeException(nameof(joinType), joinType, null);
                }
        }

        /// <summary>
        /// Keeps only the pairs that satisfy the plan. The hash path returns a filled list. The
        /// fallback is a deferred LINQ query, so its pairs are tested only when Create or a later
        /// caller enumerates it.
        /// </summary>
        private static RowSetsPart<TSource, TColumn> InnerJoin<TSource, TColumn>(RowSetsPart<TSource, TColumn> left, RowSetsPart<TSource, TColumn> right,
                                                                                 JoinConditionPlan<RowSetsPartRow<TSource, TColumn>, RowSetsPartRow<TSource, TColumn>> conditionPlan)
        {
            var rows = NodeConfiguration.UseHashJoin && conditionPlan.ProvidesHashing
                                ? DoHashJoin(left, right, conditionPlan, false, false)
                                : from leftItem in left
                                  from rightItem in right
                                  where conditionPlan.LeftFitsRight(leftItem, rightItem)
                                  select leftItem.Concat(rightItem);

            return RowSetsPart<TSource, TColumn>.Create(left, right, rows);
        }

        /// <summary>
        /// Decides which input is the preserved side, then pads unmatched rows with the other
        /// side's EmptyRow. A full join also pads the unmatched rows of the second side.
        /// </summary>
        private static RowSetsPart<TSource, TColumn> OutherJoin<TSource, TColumn>(RowSetsPart<TSource, TColumn> first, RowSetsPart<TSource, TColumn> second,
                                                                                  JoinConditionPlan<RowSetsPartRow<TSource, TColumn>, RowSetsPartRow<TSource, TColumn>> conditionPlan,
                                                                                  EJoinType joinType)
        {
            // This flag is true for Left, LeftOuter and FullJoin, keeping first on the left. For
            // Right and RightOuter it is false, so the inputs are swapped and second becomes the
            // preserved left side.
            var reverseJoin = joinType == EJoinType.Left || joinType == EJoinType.LeftOuter || joinType == EJoinType.FullJoin;
            var left = reverseJoin ? first : second;
            var right = reverseJoin ? second : first;

            IEnumerable<ItemCollection<object>> rows;
            if (NodeConfiguration.UseHashJoin && conditionPlan.ProvidesHashing)
            {
                // When the inputs were swapped, the plan is reversed so that its left arguments
                // still come from the left variable. Left rows are always kept, and right rows
                // only for FullJoin.
                rows = DoHashJoin(left, right, reverseJoin ? conditionPlan : conditionPlan.GetReversed(),
                                  true, joinType == EJoinType.FullJoin);
            }
            else
            {
                var temp = new List<ItemCollection<object>>();
                // This is the same reversal as in the hash path. The reassigned plan is used by
                // both the per-row matching and the full-join pass below.
                if (!reverseJoin)
                    conditionPlan = conditionPlan.GetReversed();
                foreach (var leftItem in left)
                {
                    var rowsForThisLeft = right.Where(rightItem => conditionPlan.LeftFitsRight(leftItem, rightItem))
                                               .Select(rightItem => leftItem.Concat(rightItem));

                    // Comparing the count before and after AddRange detects whether this left row
                    // matched anything. If it matched nothing, the row is added once, paired with
                    // an empty right row.
                    var tempCount = temp.Count;
                    temp.AddRange(rowsForThisLeft);
                    if (tempCount == temp.Count)
                        temp.Add(leftItem.Concat(right.EmptyRow()));
                }

                if (joinType == EJoinType.FullJoin)
                {
                    // This pass retests every left row for each right row. It adds the right rows
                    // that no left row fits, each preceded by an empty left row.
                    var rightRowsForOthers = right.Where(rightItem => !left.Any(leftItem => conditionPlan.LeftFitsRight(leftItem, rightItem)))
                                                  .Select(rightItem => left.EmptyRow().Concat(rightItem));
                    temp.AddRange(rightRowsForOthers);
                }

                rows = temp;
            }

            // The column order follows the swapped left/right variables. For a Right join the
            // columns of second therefore come first.
            return RowSetsPart<TSource, TColumn>.Create(left, right, rows);
        }

        /// <summary>
        /// allLefts and allRights ask that unmatched rows of that side be kept with padding.
        /// Matches found through equal hashes are always confirmed with LeftFitsRight, so the hash
        /// only narrows the candidates.
        /// </summary>
        private static IEnumerable<ItemCollection<object>> DoHashJoin<TSource, TColumn>(RowSetsPart<TSource, TColumn> left, RowSetsPart<TSource, TColumn> right,
                                                                                        JoinConditionPlan<RowSetsPartRow<TSource, TColumn>, RowSetsPartRow<TSource, TColumn>> conditionPlan,
                                                                                        bool allLefts, bool allRights)
        {
            IList<ItemCollection<object>> result = new List<ItemCollection<object>>();

            // On equal counts the right side is treated as the small one. For example, with 3 left
            // rows and 10 right rows, the lookup holds the 3 left rows and the 10 right rows probe
            // it.
            var smallIsLeft = left.RowCount < right.RowCount;

            // needAllSmalls decides whether unmatched rows of the big side are padded.
            // needOnlyRelevatedSmalls decides whether unmatched rows of the small side are padded
            // at the end.
            var needAllSmalls = smallIsLeft ? allRights : allLefts;
            var needOnlyRelevatedSmalls = smallIsLeft ? allLefts : allRights;

            var getHashCodeSmall = smallIsLeft ? conditionPlan.GetHashCodeLeft : conditionPlan.GetHashCodeRight;

            var smalls = new Lookup<int, RowSetsPartRow<TSource, TColumn>>();
            foreach (var row in smallIsLeft ? left : right)
            {
                var hash = getHashCodeSmall(row);
                // A small row without a hash can never be found by a probe. It is dropped unless
                // its side must be preserved, in which case it is stored under -1 so that GetAll
                // still returns it for padding.
                if (!hash.HasValue && !needOnlyRelevatedSmalls)
                    continue;

                smalls.Add(hash ?? -1, row);
            }

            // These two delegates restore the left/right order of the plan and of the output
            // columns, whichever side was indexed.
            Func<RowSetsPartRow<TSource, TColumn>, RowSetsPartRow<TSource, TColumn>, bool> smallFitsBig = (s, b) => smallIsLeft ? conditionPlan.LeftFitsRight(s, b) : conditionPlan.LeftFitsRight(b, s);
            Func<RowSetsPartRow<TSource, TColumn>, RowSetsPartRow<TSource, TColumn>, ItemCollection<object>> concatResultRow =
                (s, b) => smallIsLeft ? s.Concat(b) : b.Concat(s);

            var getHashCodeBig = smallIsLeft ? conditionPlan.GetHashCodeRight : conditionPlan.GetHashCodeLeft;

            var usedSmalls = new HashSet<RowSetsPartRow<TSource, TColumn>>();

            // Big rows are visited in their own order, and each one adds its matches directly
            // after the previous row's. The result is built eagerly into a list.
            foreach (var rowOfBig in smallIsLeft ? right : left)
            {
                var hash = getHashCodeBig(rowOfBig);
                var originalResultCount = result.Count;
                if (hash != null)
                {
                    // Rows in the same hash bucket are only candidates, so each is checked with
                    // the real condition.
                    var rowsOfSmall = smalls.Get(hash.Value)
                                            .Where(rowOfSmall => smallFitsBig(rowOfSmall, rowOfBig))
                                            .ToList();

                    if (needOnlyRelevatedSmalls)
                        usedSmalls.AddRange(rowsOfSmall);

                    var newRows = rowsOfSmall.Select(rowOfSmall => smallIsLeft ? rowOfSmall.Concat(rowOfBig) : rowOfBig.Concat(rowOfSmall));
                    result.AddRange(newRows);
                }

                // A big row with a null hash, or with no confirmed match, is padded with the small
                // side's empty row when its side must be kept.
                if (result.Count == originalResultCount && needAllSmalls)
                    result.Add(concatResultRow(smallIsLeft ? left.EmptyRow() : right.EmptyRow(), rowOfBig));
            }

            // Small rows never matched are appended after all probe results, in lookup order. The
            // rows stored under -1 are among them.
            if (needOnlyRelevatedSmalls)
            {
                var unusedSmalls = smalls.GetAll().Where(element => !usedSmalls.Contains(element));
                result.AddRange(unusedSmalls.Select(small => concatResultRow(small, smallIsLeft ? right.EmptyRow() : left.EmptyRow())));
            }

            return result;
        }

        /// <summary>
        /// Multimap that saves a list allocation for keys holding a single element. A key maps
        /// either to one TElement stored directly or to a List of them, and the list is created on
        /// the second Add.
        /// </summary>
        private sealed class Lookup<TKey, TElement>
        {
            private IDictionary<TKey, object> Dictionary { get; } = new Dictionary<TKey, object>();

            public IEnumerable<TElement> GetAll()
            {
                foreach (var value in Dictionary.Values)
                {
                    // Because of the two storage shapes, each dictionary value is either expanded
                    // as a list or cast back to a single element.
                    if (value is List<TElement>)
                    {
                        foreach (var e in (List<TElement>) value)
                            yield return e;
                    }
                    else
                    {
                        yield return (TElement) value;
                    }
                }
            }

            /// <summary>
            /// Returns a read-only view of the bucket's list, a one-item sequence for a lone
            /// element, or an empty list for an unknown key, so callers never receive null.
            /// </summary>
            public IReadOnlyList<TElement> Get(TKey key)
            {
                object temp;
                if (Dictionary.TryGetValue(key, out temp))
                {
                    var elements = temp as List<TElement>;
                    if (elements != null)
                        return elements.AsReadOnly();

                    return Sequence.Single((TElement) temp);
                }

                return Sequence.EmptyReadOnlyList<TElement>();
            }

            /// <summary>
            /// Duplicates are kept. Adding the same element twice under one key stores it twice.
            /// </summary>
            public void Add(TKey key, TElement element)
            {
                object temp;
                if (!Dictionary.TryGetValue(key, out temp))
                {
                    Dictionary.Add(key, element);
                    return;
                }

                var elements = temp as List<TElement>;
                if (elements != null)
                    elements.Add(element);
                else
                    Dictionary[key] = new List<TElement> {(TElement) temp, element};
            }
        }
    }
}
