/*
 * Merges int range results, such as RangeNullableInt32Aggregation partials, keeping the lowest
 * minimum and the highest maximum. The singleton Instance is its own Next, so merged results can
 * be merged again. Each GetAggregator call gives an independent Aggregator, and the
 * IAggregationResult members cast and delegate to the typed members.
 */
using System;

namespace IxbeDor.Insight.DataProcessing.Aggregations
{
    internal sealed class RangeNullableInt32NextAggregation
        : IAggregation<RangeResult<int, string>, RangeResult<int, string>>, IAggregation<IAggregationResult>
    {
        private RangeNullableInt32NextAggregation()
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

        public static RangeNullableInt32NextAggregation Instance { get; } = new RangeNullableInt32NextAggregation();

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
                // A null result throws, while an empty result is skipped and does not set Any.
                if (value.HasValue)
                {
                    // The bounds are merged separately. For -4..0, an empty result, and then 2..9,
                    // the outcome is -4..9.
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

                // The range text is rebuilt from the merged bounds by Aggregation.RangeValue.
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
                // A non-matching item type fails this cast before Add runs.
                Add((RangeResult<int, string>)item);
            }

            IAggregationResult IAggregator<IAggregationResult>.GetResult()
            {
                return GetResult();
            }
        }
    }
}
