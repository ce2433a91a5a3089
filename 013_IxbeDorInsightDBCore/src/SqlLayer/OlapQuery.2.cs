/*
 * Base for OLAP queries. It carries a helper that walks, odometer-style, every combination of
 * choices across a list of items, where each item has its own list of choices.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace IxbeDor.Insight.DBCore.SQLLayer
{
    /// <summary>
    /// Базовый класс OLAP-запросов.
    /// </summary>
    public abstract class OlapQuery : OlapExpression, ISQLQuery
    {
        protected OlapQuery()
        {
        }

        #region Internal type-helpers

        /// <summary>
        /// Each node is one digit: Current indexes its item's choice list, Max is that list's
        /// length, and Next is the node for the following item.
        /// </summary>
        protected sealed class CombinationsCalculator : IEnumerable<int>
        {
            public int Max { get; private set; }

            public int Current { get; private set; }

            public CombinationsCalculator Next { get; private set; }

            public bool Add()
            {
                // The last node turns fastest. A node moves only when it has no Next or its Next
                // has just wrapped, and it returns true when it wraps to zero itself.
                var shift = Next == null || Next.Add() ? 1 : 0;
                Current = (Current + shift) % Max;
                return Current == 0;
            }

            public void Reset()
            {
                Current = 0;

                if (Next != null)
                {
                    Next.Reset();
                }
            }

            public static CombinationsCalculator Create<TItem, TValue>(IReadOnlyList<TItem> source,
                Func<TItem, IReadOnlyList<TValue>> selector)
            {
                CombinationsCalculator result = null;
                // Built from back to front, so the returned head belongs to source[0]; an empty
                // source gives null.
                for (var itemIndex = source.Count - 1; itemIndex >= 0; itemIndex--)
                {
                    var stateList = selector(source[itemIndex]);
                    result = new CombinationsCalculator { Max = stateList.Count, Next = result };
                }

                return result;
            }

            public IList<TValue> GetItem<TItem, TValue>(IList<TItem> source,
                Func<TItem, IList<TValue>> selector)
            {
                var itemNumber = 0;
                // Pairs each node's Current with the item at the same position and picks that
                // index from the item's values.
                var result = this.Select(index => new { index, item = source[itemNumber++] })
                    .Select(a => new { a, values = selector(a.item) })
                    .Select(a => a.values[a.a.index])
                    .ToList();

                return result;
            }

            public IEnumerable<IList<TValue>> GetCombinations<TItem, TValue>(IList<TItem> source,
                Func<TItem, IList<TValue>> selector)
            {
                Reset();
                // Yields before advancing and stops once the head wraps. With list lengths 2 and 3
                // this gives (0,0),(0,1),(0,2),(1,0),(1,1),(1,2).
                do
                {
                    yield return GetItem(source, selector);
                }
                while (!Add());
            }

            public IEnumerator<int> GetEnumerator()
            {
                var node = this;
                do
                {
                    yield return node.Current;
                    node = node.Next;
                }
                while (node != null);
            }

            IEnumerator IEnumerable.GetEnumerator()
            {
                return GetEnumerator();
            }
        }


        #endregion Internal type-helpers
    }
}
