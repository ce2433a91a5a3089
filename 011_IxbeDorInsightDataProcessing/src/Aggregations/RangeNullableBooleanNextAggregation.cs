/*
 * Merges bool range results, such as RangeNullableBooleanAggregation partials, into the widest
 * range, with false below true. The singleton Instance is its own Next, so merging can repeat at
 * any depth. Each GetAggregator call gives a fresh Aggregator with separate state. The
 * IAggregationResult members cast and delegate to the typed members.
 */
using System;
using System.Collections.Generic;

namespace IxbeDor.Insight.DataProcessing.Aggregations
{
    internal sealed class RangeNullableBooleanNextAggregation
        : IAggregation<RangeResult<bool, string>, RangeResult<bool, string>>, IAggregation<IAggregationResult>
    {
        private RangeNullableBooleanNextAggregation()
        {
        }

        public IAggregator<RangeResult<bool, string>, RangeResult<bool, string>> GetAggregator()
        {
            return new Aggregator();
        }

        public IAggregation<RangeResult<bool, string>, RangeResult<bool, string>> Next()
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

        public static RangeNullableBooleanNextAggregation Instance { get; } = new RangeNullableBooleanNextAggregation();

        private sealed class Aggregator
            : IAggregator<RangeResult<bool, string>, RangeResult<bool, string>>, IAggregator<IAggregationResult>
        {
            private bool Minimum { get; set; }
            private bool Maximum { get; set; }
            private bool Any { get; set; }

            public void Add(RangeResult<bool, string> value)
            {
                if (value == null)
                {
                    throw new ArgumentNullException(nameof(value));
                }
                // A null result throws; a result whose HasValue is false is skipped, so merging
                // only empty partials still gives Empty.
                if (value.HasValue)
                {
                    // The incoming minimum replaces the running one only if it is strictly lower,
                    // meaning false against true. Merging true..true with false..true yields
                    // false..true.
                    if (
                        !Any ||
                        Comparer<bool>.Default.Compare(value.Minimum, Minimum) < 0
                    )
                    {
                        Minimum = value.Minimum;
                    }

                    // The maximum is merged separately, by comparing the running maximum against
                    // the incoming one.
                    if (
                        !Any ||
                        Comparer<bool>.Default.Compare(Maximum, value.Maximum) < 0
                    )
                    {
                        Maximum = value.Maximum;
                    }

                    Any = true;
                }
            }

            public RangeResult<bool, string> GetResult()
            {
                if (!Any)
                {
                    return RangeResult<bool, string>.Empty;
                }

                // The range text is rebuilt by Aggregation.RangeValue from the merged bounds.
                return AggregationResult.Range(Minimum, Maximum, Aggregation.RangeValue(Minimum, Maximum));
            }

            public void Reset()
            {
                Minimum = default(bool);
                Maximum = default(bool);
                Any = false;
            }

            void IAggregator<IAggregationResult>.Add(IAggregationResult item)
            {
                // A non-matching item type fails this cast before Add runs.
                Add((RangeResult<bool, string>)item);
            }

            IAggregationResult IAggregator<IAggregationResult>.GetResult()
            {
                return GetResult();
            }
        }
    }
}
