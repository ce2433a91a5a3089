/*
 * Returns a nearest-rank percentile of the nullable Guid values selected from model objects,
 * skipping nulls. The outer class checks and stores the selector and percentile, and every
 * GetAggregator call returns a new Aggregator. The Aggregator keeps only present Guids. Its
 * GetResult works out the rank from their count, takes the value at that rank, and caches it until
 * Add or Reset.
 */
using System;
using System.Collections.Generic;

using IxbeDor.Insight.DataDefs;

namespace IxbeDor.Insight.DataProcessing.Aggregations
{
    [System.Diagnostics.DebuggerDisplay("<Percentile, Guid?>")]
    internal sealed class PercentileNullableGuidAggregation<TModel> : IAggregation<TModel, ValueResult<Guid>>, IAggregation<TModel>
    {
        public PercentileNullableGuidAggregation(Func<TModel, Guid?> selector, double percentile)
        {
            if (selector == null)
                throw new ArgumentNullException(nameof(selector));

            // Excluding 0 ensures a rank of at least 1 for any non-empty buffer.
            if (percentile <= 0 || percentile > 100)
                throw new ArgumentOutOfRangeException(nameof(percentile), percentile, "Percentile value should be in the range (0;100]");

            Selector = selector;
            Percentile = percentile;
        }

        public Func<TModel, Guid?> Selector { get; }
        public double Percentile { get; }

        public IAggregator<TModel, ValueResult<Guid>> GetAggregator()
        {
            return new Aggregator(this);
        }

        IAggregation<ValueResult<Guid>, ValueResult<Guid>> IAggregation<TModel, ValueResult<Guid>>.Next()
        {
            return null;
        }

        /// <summary>
        /// A fresh Aggregator here too, so each caller gets its own buffer.
        /// </summary>
        IAggregator<TModel> IAggregation<TModel>.GetAggregator()
        {
            return new Aggregator(this);
        }

        IAggregation<IAggregationResult> IAggregation<TModel>.Next()
        {
            return null;
        }

        private sealed class Aggregator : IAggregator<TModel, ValueResult<Guid>>, IAggregator<TModel>
        {
            public Aggregator(PercentileNullableGuidAggregation<TModel> owner)
            {
                if (owner == null)
                    throw new ArgumentNullException(nameof(owner));

                Owner = owner;
            }

            public PercentileNullableGuidAggregation<TModel> Owner { get; }

            private IList<Guid> Values { get; } = new List<Guid>();
            /// <summary>
            /// Holds the computed result. Null means it has not been computed since construction,
            /// the last Add or the last Reset.
            /// </summary>
            private ValueResult<Guid> Result { get; set; }

            public void Add(TModel value)
            {
                Guid? selectedValue = Owner.Selector(value);
                // Null Guids are skipped and never counted.
                if (selectedValue != null)
                    Values.Add(selectedValue.Value);
                // The cache is cleared even when the value was skipped.
                Result = null;
            }

            public ValueResult<Guid> GetResult()
            {
                // Empty is returned when every selection so far was null or nothing was added.
                if (Values.Count == 0)
                    return ValueResult<Guid>.Empty;

                if (Result != null)
                    return Result;

                Guid calculatedValue = CalculateValue();
                Result = AggregationResult.Value(calculatedValue);

                return Result;
            }

            private Guid CalculateValue()
            {
                // Example: 9 stored values at percentile 50 give 4.5, which rounds up to 5.
                int val = (int)Math.Ceiling((Owner.Percentile / 100) * Values.Count);
                // The rank of 5 above becomes index 4. A rank of count or more is held at the last
                // index.
                int index = val >= Values.Count ? Values.Count - 1 : val - 1;

                // Ordering comes from Comparer<Guid>.Default.
                return PercentileSelector<Guid>.GetValue(Values, index, Comparer<Guid>.Default);
            }

            /// <summary>
            /// Clears the stored Guids and the cache, so the aggregator can be reused.
            /// </summary>
            public void Reset()
            {
                Values.Clear();
                Result = null;
            }

            /// <summary>
            /// Returns the typed, cached result through the non-generic interface.
            /// </summary>
            IAggregationResult IAggregator<TModel>.GetResult()
            {
                return GetResult();
            }
        }
    }
}
