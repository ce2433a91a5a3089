/*
 * Picks, from a stream of models, the value that belongs to the model with the greatest non-null
 * Guid key. The aggregation only stores the two selectors and creates a new Aggregator for each
 * GetAggregator call; every Aggregator keeps its own best key and value. Add is called once per
 * model, GetResult reads the current answer, and Reset clears the state so the aggregator can be
 * reused. Both Next methods return null, so unlike the Min and Max aggregations in this document
 * it offers no stage for combining results.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;

namespace IxbeDor.Insight.DataProcessing.Aggregations
{
    /// <summary>
    /// Holds the value selector and the ordering selector, both required; neither selector is
    /// changed after construction, so aggregators created from one instance share only these
    /// functions.
    /// </summary>
    [DebuggerDisplay(@"<Last, Guid?>")]
    internal sealed class LastByNullableGuidAggregation<TModel, TValue> : IAggregation<TModel, ValueResult<TValue>>, IAggregation<TModel>
    {
        public LastByNullableGuidAggregation(Func<TModel, TValue> selector, Func<TModel, Guid?> orderBySelector)
        {
            if (selector == null) throw new ArgumentNullException(nameof(selector));
            if (orderBySelector == null) throw new ArgumentNullException(nameof(orderBySelector));

            this.Selector = selector;
            this.OrderBySelector = orderBySelector;
        }

        private Func<TModel, TValue> Selector { get; }

        private Func<TModel, Guid?> OrderBySelector { get; }

        public IAggregator<TModel, ValueResult<TValue>> GetAggregator()
        {
            return new Aggregator(this);
        }

        IAggregation<ValueResult<TValue>, ValueResult<TValue>> IAggregation<TModel, ValueResult<TValue>>.Next()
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


        private sealed class Aggregator : IAggregator<TModel, ValueResult<TValue>>, IAggregator<TModel>
        {
            public Aggregator(LastByNullableGuidAggregation<TModel, TValue> owner)
            {
                if (owner == null) throw new ArgumentNullException(nameof(owner));

                this.Owner = owner;
            }

            public LastByNullableGuidAggregation<TModel, TValue> Owner { get; }

            /// <summary>
            /// Stays null until a model with a non-null key arrives, which makes it the empty flag
            /// that GetResult checks.
            /// </summary>
            private Guid? OrderByValue { get; set; }

            private TValue Value { get; set; }

            public void Add(TModel value)
            {
                var orderBy = this.Owner.OrderBySelector(value);

                // Models with a null key are skipped. A key replaces the stored one only when it
                // is strictly greater under Comparer ordering, so among equal keys the first model
                // added keeps its value: for keys A, B, A with B greatest, the result is the value
                // of B. The value selector runs only when a replacement happens.
                if ((orderBy != null) && ((this.OrderByValue == null) || (Comparer<Guid?>.Default.Compare(this.OrderByValue, orderBy) < 0)))
                {
                    this.OrderByValue = orderBy;
                    this.Value = this.Owner.Selector(value);
                }
            }

            public ValueResult<TValue> GetResult()
            {
                // Empty means no model had a non-null key; a stored value that is itself default
                // still produces a non-empty result.
                return this.OrderByValue == null ? ValueResult<TValue>.Empty : AggregationResult.Value(this.Value);
            }

            public void Reset()
            {
                this.OrderByValue = default;
                this.Value = default;
            }

            IAggregationResult IAggregator<TModel>.GetResult()
            {
                return this.GetResult();
            }
        }
    }
}
