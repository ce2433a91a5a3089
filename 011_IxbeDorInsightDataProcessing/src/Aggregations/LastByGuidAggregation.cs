/*
 * Keeps the selector value of the model whose Guid key is largest under the default Guid comparer.
 * The outer class holds the selectors. Each GetAggregator call creates an Aggregator that keeps
 * the running maximum and reaches the delegates through Owner. Models are fed with Add, the answer
 * is read with GetResult, and Reset makes the aggregator reusable.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;

namespace IxbeDor.Insight.DataProcessing.Aggregations
{
    [DebuggerDisplay("<Last, Guid>")]
    internal sealed class LastByGuidAggregation<TModel, TValue> : IAggregation<TModel, ValueResult<TValue>>, IAggregation<TModel>
    {
        public LastByGuidAggregation(Func<TModel, TValue> selector, Func<TModel, Guid> orderBySelector)
        {
            if (selector == null)
                throw new ArgumentNullException(nameof(selector));
            if (orderBySelector == null)
                throw new ArgumentNullException(nameof(orderBySelector));

            Selector = selector;
            OrderBySelector = orderBySelector;
        }

        private Func<TModel, TValue> Selector { get; }

        private Func<TModel, Guid> OrderBySelector { get; }

        public IAggregator<TModel, ValueResult<TValue>> GetAggregator()
        {
            return new Aggregator(this);
        }

        /// <summary>
        /// Returns null on both interfaces, so nothing is chained after this aggregation.
        /// </summary>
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
            public Aggregator(LastByGuidAggregation<TModel, TValue> owner)
            {
                if (owner == null)
                    throw new ArgumentNullException(nameof(owner));

                Owner = owner;
            }

            public LastByGuidAggregation<TModel, TValue> Owner { get; }

            /// <summary>
            /// Largest key so far. It is valid only after Any is set, since the all-default Guid
            /// can be a real key.
            /// </summary>
            private Guid OrderByValue { get; set; }

            private TValue Value { get; set; }

            /// <summary>
            /// The first Add sets this flag, and GetResult relies on it to decide between Empty and
            /// a value.
            /// </summary>
            private bool Any { get; set; }

            public void Add(TModel value)
            {
                // The key is computed on every call, while the value selector runs only for a
                // model that takes the lead.
                var selectorValue = Owner.OrderBySelector(value);
                if (Any)
                {
                    // The held key is the left operand, so a model wins only when its key is
                    // strictly greater, and among equal keys the first one added is kept.
                    if (Comparer<Guid>.Default.Compare(OrderByValue, selectorValue) < 0)
                    {
                        OrderByValue = selectorValue;
                        Value = Owner.Selector(value);
                    }
                }
                else
                {
                    OrderByValue = selectorValue;
                    Value = Owner.Selector(value);
                    Any = true;
                }
            }

            public ValueResult<TValue> GetResult()
            {
                // Empty is returned only when no model was added since creation or the last Reset.
                if (!Any)
                    return ValueResult<TValue>.Empty;

                return AggregationResult.Value(Value);
            }

            public void Reset()
            {
                // All three fields are cleared so reuse starts exactly like a new aggregator.
                OrderByValue = default(Guid);
                Value = default(TValue);
                Any = false;
            }

            IAggregationResult IAggregator<TModel>.GetResult()
            {
                return GetResult();
            }
        }
    }
}
