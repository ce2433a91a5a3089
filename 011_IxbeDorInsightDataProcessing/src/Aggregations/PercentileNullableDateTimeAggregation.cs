/*
 * Returns a nearest-rank percentile of the nullable DateTime values selected from model objects,
 * ignoring nulls. The outer class keeps the checked selector and percentile, and each
 * GetAggregator call makes a new Aggregator. Its buffer holds only present values. GetResult works
 * out the index from that buffer's count, reads the value with PercentileSelector, and caches it
 * until Add or Reset.
 */
using System;
using System.Collections.Generic;

using IxbeDor.Insight.DataDefs;

namespace IxbeDor.Insight.DataProcessing.Aggregations
{
    [System.Diagnostics.DebuggerDisplay("<Percentile, DateTime?>")]
    internal sealed class PercentileNullableDateTimeAggregation<TModel> : IAggregation<TModel, ValueResult<DateTime>>, IAggregation<TModel>
    {
        public PercentileNullableDateTimeAggregation(Func<TModel, DateTime?> selector, double percentile)
        {
            if (selector == null)
                throw new ArgumentNullException(nameof(selector));

            // A percentile of 0 or above 100 throws, which keeps the later rank between 1 and
            // count.
            if (percentile <= 0 || percentile > 100)
                throw new ArgumentOutOfRangeException(nameof(percentile), percentile, "Percentile value should be in the range (0;100]");

            Selector = selector;
            Percentile = percentile;
        }

        public Func<TModel, DateTime?> Selector { get; }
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
        /// Also a new Aggregator, so neither interface view shares a buffer.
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
            public Aggregator(PercentileNullableDateTimeAggregation<TModel> owner)
            {
                if (owner == null)
                    throw new ArgumentNullException(nameof(owner));

                Owner = owner;
            }

            public PercentileNullableDateTimeAggregation<TModel> Owner { get; }

            private IList<DateTime> Values { get; } = new List<DateTime>();
            /// <summary>
            /// Holds the computed result. Null means it has not been computed since construction,
            /// the last Add or the last Reset.
            /// </summary>
            private ValueResult<DateTime> Result { get; set; }

            public void Add(TModel value)
            {
                DateTime? selectedValue = Owner.Selector(value);
                // A missing DateTime is skipped and does not count toward the rank.
                if (selectedValue != null)
                    Values.Add(selectedValue.Value);
                // Invalidated on every Add, whether or not a value was stored.
                Result = null;
            }

            public ValueResult<DateTime> GetResult()
            {
                // Empty is returned when nothing, or only nulls, has been added.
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
                // With 4 stored values at percentile 100, the rank is 4.
                int val = (int)Math.Ceiling((Owner.Percentile / 100) * Values.Count);
                // The rank of 4 above reaches count, so the index is held at 3, the last position.
                int index = val >= Values.Count ? Values.Count - 1 : val - 1;

                // Comparer<DateTime>.Default compares ticks and ignores Kind.
                return PercentileSelector<DateTime>.GetValue(Values, index, Comparer<DateTime>.Default);
            }

            /// <summary>
            /// Clears the buffer and the cache, so the aggregator can start over.
            /// </summary>
            public void Reset()
            {
                Values.Clear();
                Result = null;
            }

            /// <summary>
            /// Returns the typed, cached result.
            /// </summary>
            IAggregationResult IAggregator<TModel>.GetResult()
            {
                return GetResult();
            }
        }
    }
}
