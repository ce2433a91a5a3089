/*
 * Merges int range results, such as RangeInt32Aggregation partials, by keeping the lowest minimum
 * and the highest maximum. The singleton Instance returns itself from Next, so results can be
 * merged again at any depth. Each GetAggregator call gives a fresh Aggregator, and the
 * IAggregationResult members cast and delegate.
 */
using System;

namespace IxbeDor.Insight.DataProcessing.Aggregations
{
    internal sealed class RangeInt32NextAggregation
        : IAggregation<RangeResult<int, string>, RangeResult<int, string>>, IAggregation<IAggregationResult>
    {
        private RangeInt32NextAggregation()
        {
        }

        public IAggregator<RangeResult<int, string>, RangeResult<int, string>> GetAggregator()
        {
            return new Aggregator();
        }

        public IAggregation<RangeResult<int, string>, RangeResult<int, string>> Next()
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

        public static RangeInt32NextAggregation Instance { get; } = new RangeInt32NextAggregation();

        private sealed class Aggregator
            : IAggregator<RangeResult<int, string>, RangeResult<int, string>>, IAggregator<IAggregationResult>
        {
            private int Minimum { get; set; }
            private int Maximum { get; set; }
            private bool Any { get; set; }

            public void Add(RangeResult<int, string> value)
            {
                if (value == null)
                {
                    throw new ArgumentNullException(nameof(value));
                }
                // A null result throws, while a result without a value is skipped and leaves Any
                // false if nothing else arrives.
                if (value.HasValue)
                {
                    // Bounds are merged independently. For -4..0 merged with 2..9, the minimum
                    // stays -4 and the maximum becomes 9.
                    if (
                        !Any ||
                        value.Minimum < Minimum
                    )
                    {
                        Minimum = value.Minimum;
                    }

                    if (
                        !Any ||
                        Maximum < value.Maximum
                    )
                    {
                        Maximum = value.Maximum;
                    }

                    Any = true;
                }
            }

            public RangeResult<int, string> GetResult()
            {
                if (!Any)
                {
                    return RangeResult<int, string>.Empty;
                }

                // The range text comes from Aggregation.RangeValue over the merged bounds, not
                // from the inputs.
                return AggregationResult.Range(Minimum, Maximum, Aggregation.RangeValue(Minimum, Maximum));
            }

            public void Reset()
            {
                Minimum = default(int);
                Maximum = default(int);
                Any = false;
            }

            void IAggregator<IAggregationResult>.Add(IAggregationResult item)
            {
                // An item of another result type fails this cast before Add runs.
                Add((RangeResult<int, string>)item);
            }

            IAggregationResult IAggregator<IAggregationResult>.GetResult()
            {
                return GetResult();
            }
        }
    }
}
