/*
 * Finds the largest Guid among already-produced ValueResult<Guid> values, and serves as its own
 * next stage so that merged results can be merged again at any depth. The shared Instance hands
 * out a new Aggregator on each GetAggregator call, so all per-run state lives in that aggregator.
 * Callers feed it through Add, read GetResult, and may call Reset to reuse it.
 */
using System;
using System.Collections.Generic;

namespace IxbeDor.Insight.DataProcessing.Aggregations
{
    internal sealed class MaxNullableGuidNextAggregation
        : IAggregation<ValueResult<Guid>, ValueResult<Guid>>, IAggregation<IAggregationResult>
    {
        private MaxNullableGuidNextAggregation()
        {
        }

        public IAggregator<ValueResult<Guid>, ValueResult<Guid>> GetAggregator()
        {
            return new Aggregator();
        }

        /// <summary>
        /// Returning this means results that were already merged are combined again under the same
        /// maximum rule.
        /// </summary>
        public IAggregation<ValueResult<Guid>, ValueResult<Guid>> Next()
        {
            return this;
        }

        IAggregator<IAggregationResult> IAggregation<IAggregationResult>.GetAggregator()
        {
            return new Aggregator();
        }

        IAggregation<IAggregationResult> IAggregation<IAggregationResult>.Next()
        {
            return this;
        }

        public static MaxNullableGuidNextAggregation Instance { get; } = new MaxNullableGuidNextAggregation();

        /// <summary>
        /// The running maximum is held as a nullable Guid, and null means no input with a value has
        /// arrived yet.
        /// </summary>
        private sealed class Aggregator
            : IAggregator<ValueResult<Guid>, ValueResult<Guid>>, IAggregator<IAggregationResult>
        {
            private Guid? Value
            {
                get; set;
            }

            public void Add(ValueResult<Guid> value)
            {
                if (value == null)
                {
                    throw new ArgumentNullException(nameof(value));
                }
                if (value.HasValue)
                {
                    // The first valued input goes in without a comparison. After that,
                    // Comparer<Guid>.Default orders by Guid.CompareTo, and the strict < 0 test
                    // keeps the current value on a tie.
                    if (!Value.HasValue || Comparer<Guid>.Default.Compare(Value.GetValueOrDefault(), value.Value) < 0)
                    {
                        Value = value.Value;
                    }
                }
            }

            public ValueResult<Guid> GetResult()
            {
                // With no valued input, or after Reset, the result is Empty rather than a default
                // Guid.
                if (!Value.HasValue)
                {
                    return ValueResult<Guid>.Empty;
                }
                return AggregationResult.Value(Value.GetValueOrDefault());
            }

            public void Reset()
            {
                Value = default(Guid?);
            }

            void IAggregator<IAggregationResult>.Add(IAggregationResult item)
            {
                // An item that is not a ValueResult<Guid> fails this cast before Add runs.
                Add((ValueResult<Guid>)item);
            }

            IAggregationResult IAggregator<IAggregationResult>.GetResult()
            {
                return GetResult();
            }
        }
    }
}
