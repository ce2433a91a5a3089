/*
 * Merges bool range results, such as the partial results of RangeBooleanAggregation, by taking the
 * lowest minimum and the highest maximum. The singleton Instance returns itself from Next, so
 * merging can repeat at any depth. Each GetAggregator call gives a fresh Aggregator with its own
 * running bounds. The IAggregationResult members cast their input and delegate to the typed ones.
 */
using System;
using System.Collections.Generic;

namespace IxbeDor.Insight.DataProcessing.Aggregations
{
    internal sealed class RangeBooleanNextAggregation
        : IAggregation<RangeResult<bool, string>, RangeResult<bool, string>>, IAggregation<IAggregationResult>
    {
        private RangeBooleanNextAggregation()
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

        public static RangeBooleanNextAggregation Instance { get; } = new RangeBooleanNextAggregation();

        private sealed class Aggregator
            : IAggregator<RangeResult<bool, string>, RangeResult<bool, string>>, IAggregator<IAggregationResult>
        {
            private bool Minimum { get; set; }
            private bool Maximum { get; set; }
            private bool Any { get; set; }

            /// <summary>
            /// A null result throws. A result whose HasValue is false is skipped and leaves Any
            /// untouched, so merging only empty ranges still gives Empty.
            /// </summary>
            public void Add(RangeResult<bool, string> value)
            {
                if (value == null)
                {
                    throw new ArgumentNullException(nameof(value));
                }
                if (value.HasValue)
                {
                    // Each bound is compared on its own: the incoming minimum against the running
                    // minimum, and the running maximum against the incoming maximum. Merging
                    // false..false with true..true yields false..true.
                    if (
                        !Any ||
                        Comparer<bool>.Default.Compare(value.Minimum, Minimum) < 0
                    )
                    {
                        Minimum = value.Minimum;
                    }

                    if (
                        !Any ||
                        Comparer<bool>.Default.Compare(Maximum, value.Maximum) < 0
                    )
                    {
                        Maximum = value.Maximum;
                    }

                    // Any is set only after both bounds are written, so the first valued result
                    // initialises both.
                    Any = true;
                }
            }

            public RangeResult<bool, string> GetResult()
            {
                if (!Any)
                {
                    return RangeResult<bool, string>.Empty;
                }

                // The text part is rebuilt by Aggregation.RangeValue from the merged bounds, not
                // carried over from the inputs.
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
                // An item of any other result type fails this cast before Add runs.
                Add((RangeResult<bool, string>)item);
            }

            IAggregationResult IAggregator<IAggregationResult>.GetResult()
            {
                return GetResult();
            }
        }
    }
}
