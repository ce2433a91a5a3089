/*
 * Returns a nearest-rank percentile of the DateTime values selected from model objects. The outer
 * class keeps the checked selector and percentile, and each GetAggregator call, through either
 * interface, builds a separate Aggregator. That Aggregator buffers every selected value on Add.
 * GetResult works out and caches the chosen value, and any Add or Reset drops the cache so it is
 * worked out again.
 */
using System;
using System.Collections.Generic;

using IxbeDor.Insight.DataDefs;

namespace IxbeDor.Insight.DataProcessing.Aggregations
{
    [System.Diagnostics.DebuggerDisplay("<Percentile, DateTime>")]
    internal sealed class PercentileDateTimeAggregation<TModel> : IAggregation<TModel, ValueResult<DateTime>>, IAggregation<TModel>
    {
        public PercentileDateTimeAggregation(Func<TModel, DateTime> selector, double percentile)
        {
            if (selector == null)
                throw new ArgumentNullException(nameof(selector));

            // The open lower bound guarantees a rank of at least 1, so the index never drops below
            // zero.
            if (percentile <= 0 || percentile > 100)
                throw new ArgumentOutOfRangeException(nameof(percentile), percentile, "Percentile value should be in the range (0;100]");

            Selector = selector;
            Percentile = percentile;
        }

        public Func<TModel, DateTime> Selector { get; }
        public double Percentile { get; }

        public IAggregator<TModel, ValueResult<DateTime>> GetAggregator()
        {
            return new Aggregator(this);
        }

        IAggregation<ValueResult<DateTime>, ValueResult<DateTime>> IAggregation<TModel, ValueResult<DateTime>>.Next()
        {
            return null;
        }

        /// <summary>
        /// This is also a fresh Aggregator, so the two interface views never share a buffer.
        /// </summary>
        IAggregator<TModel> IAggregation<TModel>.GetAggregator()
        {
            return new Aggregator(this);
        }

        IAggregation<IAggregationResult> IAggregation<TModel>.Next()
        {
            return null;
        }

        private sealed class Aggregator : IAggregator<TModel, ValueResult<DateTime>>, IAggregator<TModel>
        {
            public Aggregator(PercentileDateTimeAggregation<TModel> owner)
            {
                if (owner == null)
                    throw new ArgumentNullException(nameof(owner));

                Owner = owner;
            }

            public PercentileDateTimeAggregation<TModel> Owner { get; }

            private IList<DateTime> Values { get; } = new List<DateTime>();
            /// <summary>
            /// Holds the computed result. Null means it has not been computed since construction,
            /// the last Add or the last Reset.
            /// </summary>
            private ValueResult<DateTime> Result { get; set; }

            public void Add(TModel value)
            {
                DateTime selectedValue = Owner.Selector(value);
                Values.Add(selectedValue);
                // Invalidates any earlier result, because the rank depends on the buffer's count.
                Result = null;
            }

            public ValueResult<DateTime> GetResult()
            {
                // An empty buffer yields Empty without caching anything.
                if (Values.Count == 0)
                    return ValueResult<DateTime>.Empty;

                if (Result != null)
                    return Result;

                DateTime calculatedValue = CalculateValue();
                Result = AggregationResult.Value(calculatedValue);

                return Result;
            }

            private DateTime CalculateValue()
            {
                // With 7 values at percentile 30, 2.1 rounds up to 3.
                int val = (int)Math.Ceiling((Owner.Percentile / 100) * Values.Count);
                // The rank from above becomes index 2. A rank at or past count is held at the last
                // position, count − 1.
                int index = val >= Values.Count ? Values.Count - 1 : val - 1;

                // Comparer<DateTime>.Default compares ticks only and ignores Kind, so local and
                // UTC values are ranked by their raw ticks.
                return PercentileSelector<DateTime>.GetValue(Values, index, Comparer<DateTime>.Default);
            }

            public void Reset()
            {
                Values.Clear();
                Result = null;
            }

            /// <summary>
            /// Goes through the typed GetResult, so both views share the cache.
            /// </summary>
            IAggregationResult IAggregator<TModel>.GetResult()
            {
                return GetResult();
            }
        }
    }
}
