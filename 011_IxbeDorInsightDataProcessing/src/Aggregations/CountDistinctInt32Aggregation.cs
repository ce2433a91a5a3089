/*
 * Counts how many different int keys the selector yields across the added items. Each Aggregator
 * stores the keys it has seen in its own hash set and reports the size of that set. Next returns
 * null in both interface forms, so no stage for merging results is supplied. Distinct counts
 * cannot simply be added: keys {1, 2} and {2, 3} give 2 + 2, but only 3 distinct keys.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using static IxbeDor.Insight.DataProcessing.Aggregations.AggregationResult;

namespace IxbeDor.Insight.DataProcessing.Aggregations
{
    [DebuggerDisplay(@"<CountDistinct, int>")]
    internal sealed class CountDistinctInt32Aggregation<TModel> : IAggregation<TModel, ValueResult<int>>, IAggregation<TModel>
    {
        public CountDistinctInt32Aggregation(Func<TModel, int> selector)
        {
            if (selector == null)
                throw new ArgumentNullException(nameof(selector));
            Selector = selector;
        }

        private Func<TModel, int> Selector { get; }

        #region IAggregation

        public IAggregator<TModel, ValueResult<int>> GetAggregator()
        {
            return new Aggregator(this);
        }

        public IAggregation<ValueResult<int>, ValueResult<int>> Next()
        {
            return null;
        }

        IAggregator<TModel> IAggregation<TModel>.GetAggregator()
        {
            return new Aggregator(this);
        }

        IAggregation<IAggregationResult> IAggregation<TModel>.Next()
        {
            return null;
        }

        #endregion IAggregation

        //  ================================================================
        //  Вычисления
        //  ================================================================

        private sealed class Aggregator : IAggregator<TModel, ValueResult<int>>, IAggregator<TModel>
        {
            public Aggregator(CountDistinctInt32Aggregation<TModel> owner)
            {
                if (owner == null)
                    throw new ArgumentNullException(nameof(owner));
                Owner = owner;
            }

            public CountDistinctInt32Aggregation<TModel> Owner { get; }

            /// <summary>
            /// Memory grows with the number of distinct keys, not with the number of items.
            /// </summary>
            private ISet<int> Values { get; } = new HashSet<int>();

            public void Add(TModel value)
            {
                int localValue = Owner.Selector(value);
                // Adding a key that is already in the set leaves the set unchanged, so selector
                // outputs 4, 7 and 4 give a count of 2.
                Values.Add(localValue);
            }

            public ValueResult<int> GetResult()
            {
                return Value(Values.Count);
            }

            public void Reset()
            {
                // Clearing the set, and not just a counter, is what lets the next group start with
                // no keys seen.
                Values.Clear();
            }

            #region IAggregator

            IAggregationResult IAggregator<TModel>.GetResult()
            {
                return GetResult();
            }

            #endregion IAggregator
        }
    }
}
