/*
 * Returns a nearest-rank percentile of the Guid values selected from model objects. The outer
 * class keeps the checked selector and percentile and gives each GetAggregator caller a new
 * Aggregator. Each Aggregator keeps every selected Guid, duplicates included. Its GetResult picks
 * the value at the computed rank and caches it, and Add and Reset both drop that cache.
 */
using System;
using System.Collections.Generic;

using IxbeDor.Insight.DataDefs;

namespace IxbeDor.Insight.DataProcessing.Aggregations
{
    [System.Diagnostics.DebuggerDisplay("<Percentile, Guid>")]
    internal sealed class PercentileGuidAggregation<TModel> : IAggregation<TModel, ValueResult<Guid>>, IAggregation<TModel>
    {
        public PercentileGuidAggregation(Func<TModel, Guid> selector, double percentile)
        {
            if (selector == null)
                throw new ArgumentNullException(nameof(selector));

            // Rejecting 0 keeps the later rank at 1 or more for any non-empty buffer.
            if (percentile <= 0 || percentile > 100)
                throw new ArgumentOutOfRangeException(nameof(percentile), percentile, "Percentile value should be in the range (0;100]");

            Selector = selector;
            Percentile = percentile;
        }

        public Func<TModel, Guid> Selector { get; }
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
        /// A separate Aggregator again, so a buffer is never shared between two callers.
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
            public Aggregator(PercentileGuidAggregation<TModel> owner)
            {
                if (owner == null)
                    throw new ArgumentNullException(nameof(owner));

                Owner = owner;
            }

            public PercentileGuidAggregation<TModel> Owner { get; }

            private IList<Guid> Values { get; } = new List<Guid>();
            /// <summary>
            /// Holds the computed result. Null means it has not been computed since construction,
            /// the last Add or the last Reset.
            /// </summary>
            private ValueResult<Guid> Result { get; set; }

            public void Add(TModel value)
            {
                Guid selectedValue = Owner.Selector(value);
                Values.Add(selectedValue);
                // Forces GetResult to work out the value again over the grown buffer.
                Result = null;
            }

            public ValueResult<Guid> GetResult()
            {
                // No Guids collected means an Empty result, and nothing is cached.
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
                // With 4 values at percentile 60, 2.4 rounds up to 3.
                int val = (int)Math.Ceiling((Owner.Percentile / 100) * Values.Count);
                // Zero-based index 2 follows from the rank of 3 above. A rank of count or more
                // stays on index count − 1.
                int index = val >= Values.Count ? Values.Count - 1 : val - 1;

                // The order used is the one Comparer<Guid>.Default provides.
                return PercentileSelector<Guid>.GetValue(Values, index, Comparer<Guid>.Default);
            }

            /// <summary>
            /// After Reset the aggregator behaves as newly built.
            /// </summary>
            public void Reset()
            {
                Values.Clear();
                Result = null;
            }

            /// <summary>
            /// Shares the typed cache.
            /// </summary>
            IAggregationResult IAggregator<TModel>.GetResult()
            {
                return GetResult();
            }
        }
    }
}
