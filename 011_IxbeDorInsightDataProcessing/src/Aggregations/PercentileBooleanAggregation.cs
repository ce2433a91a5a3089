/*
 * Returns a nearest-rank percentile of the boolean values selected from model objects. The outer
 * class only holds the checked selector and percentile. Every GetAggregator call returns a new
 * Aggregator with its own buffer. Callers Add items and then call GetResult, which works out the
 * value once and caches it until the next Add or Reset.
 */
using System;
using System.Collections.Generic;

using IxbeDor.Insight.DataDefs;

namespace IxbeDor.Insight.DataProcessing.Aggregations
{
    [System.Diagnostics.DebuggerDisplay("<Percentile, bool>")]
    internal sealed class PercentileBooleanAggregation<TModel> : IAggregation<TModel, ValueResult<bool>>, IAggregation<TModel>
    {
        public PercentileBooleanAggregation(Func<TModel, bool> selector, double percentile)
        {
            if (selector == null)
                throw new ArgumentNullException(nameof(selector));

            // Zero is excluded so that, for any non-empty buffer, the rank worked out later is at
            // least 1.
            if (percentile <= 0 || percentile > 100)
                throw new ArgumentOutOfRangeException(nameof(percentile), percentile, "Percentile value should be in the range (0;100]");

            Selector = selector;
            Percentile = percentile;
        }

        public Func<TModel, bool> Selector { get; }
        public double Percentile { get; }

        public IAggregator<TModel, ValueResult<bool>> GetAggregator()
        {
            return new Aggregator(this);
        }

        IAggregation<ValueResult<bool>, ValueResult<bool>> IAggregation<TModel, ValueResult<bool>>.Next()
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

        private sealed class Aggregator : IAggregator<TModel, ValueResult<bool>>, IAggregator<TModel>
        {
            public Aggregator(PercentileBooleanAggregation<TModel> owner)
            {
                if (owner == null)
                    throw new ArgumentNullException(nameof(owner));

                Owner = owner;
            }

            public PercentileBooleanAggregation<TModel> Owner { get; }

            private IList<bool> Values { get; } = new List<bool>();
            /// <summary>
            /// Holds the computed result. Null means it has not been computed since construction,
            /// the last Add or the last Reset.
            /// </summary>
            private ValueResult<bool> Result { get; set; }

            public void Add(TModel value)
            {
                bool selectedValue = Owner.Selector(value);
                Values.Add(selectedValue);
                // Dropping the cache here stops GetResult from returning a value worked out over
                // fewer items.
                Result = null;
            }

            public ValueResult<bool> GetResult()
            {
                // The empty case is not cached, so it returns Empty each time until something is
                // added.
                if (Values.Count == 0)
                    return ValueResult<bool>.Empty;

                if (Result != null)
                    return Result;

                bool calculatedValue = CalculateValue();
                Result = AggregationResult.Value(calculatedValue);

                return Result;
            }

            private bool CalculateValue()
            {
                // Rank = ceiling(percentile / 100 × count). With 5 values at percentile 50, 2.5
                // rounds up to 3, which gives zero-based index 2.
                int val = (int)Math.Ceiling((Owner.Percentile / 100) * Values.Count);
                // When the rank reaches count, the index is held at count − 1. For example,
                // percentile 100 over 4 values gives rank 4 and index 3.
                int index = val >= Values.Count ? Values.Count - 1 : val - 1;

                // Comparer<bool>.Default ranks false below true.
                return PercentileSelector<bool>.GetValue(Values, index, Comparer<bool>.Default);
            }

            public void Reset()
            {
                Values.Clear();
                Result = null;
            }

            /// <summary>
            /// The non-generic view returns the same cached result.
            /// </summary>
            IAggregationResult IAggregator<TModel>.GetResult()
            {
                return GetResult();
            }
        }
    }
}
