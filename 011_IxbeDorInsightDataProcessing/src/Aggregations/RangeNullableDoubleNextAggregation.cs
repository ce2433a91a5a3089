/*
 * Merges double range results, such as RangeNullableDoubleAggregation partials, into one range
 * from the lowest minimum to the highest maximum. NaN is treated as lowest. The singleton Instance
 * returns itself from Next, so merging can repeat. Each GetAggregator call gives a separate
 * Aggregator, and the IAggregationResult members cast and delegate.
 */
using System;

namespace IxbeDor.Insight.DataProcessing.Aggregations
{
    internal sealed class RangeNullableDoubleNextAggregation
        : IAggregation<RangeResult<double, string>, RangeResult<double, string>>, IAggregation<IAggregationResult>
    {
        private RangeNullableDoubleNextAggregation()
        {
        }

        public IAggregator<RangeResult<double, string>, RangeResult<double, string>> GetAggregator()
        {
            return new Aggregator();
        }

        public IAggregation<RangeResult<double, string>, RangeResult<double, string>> Next()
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

        public static RangeNullableDoubleNextAggregation Instance { get; } = new RangeNullableDoubleNextAggregation();

        private sealed class Aggregator
            : IAggregator<RangeResult<double, string>, RangeResult<double, string>>, IAggregator<IAggregationResult>
        {
            private double Minimum { get; set; }
            private double Maximum { get; set; }
            private bool Any { get; set; }

            public void Add(RangeResult<double, string> value)
            {
                if (value == null)
                {
                    throw new ArgumentNullException(nameof(value));
                }
                // A null result throws, and a result without a value is skipped without marking
                // Any.
                if (value.HasValue)
                {
                    // A NaN incoming minimum takes over and then stays, because no later minimum
                    // compares below NaN with <. Merging NaN..2 with 1..5 keeps NaN as the
                    // minimum.
                    if (
                        !Any ||
                        value.Minimum < Minimum ||
                        double.IsNaN(value.Minimum)
                    )
                    {
                        Minimum = value.Minimum;
                    }

                    // A NaN running maximum gives way to any later maximum, and a NaN incoming
                    // maximum never replaces a numeric one. The example above ends with a maximum
                    // of 5.
                    if (
                        !Any ||
                        Maximum < value.Maximum ||
                        double.IsNaN(Maximum)
                    )
                    {
                        Maximum = value.Maximum;
                    }

                    Any = true;
                }
            }

            public RangeResult<double, string> GetResult()
            {
                if (!Any)
                {
                    return RangeResult<double, string>.Empty;
                }

                // The range text is recomputed from the merged bounds, not copied from an input.
                return AggregationResult.Range(Minimum, Maximum, Aggregation.RangeValue(Minimum, Maximum));
            }

            public void Reset()
            {
                Minimum = default(double);
                Maximum = default(double);
                Any = false;
            }

            void IAggregator<IAggregationResult>.Add(IAggregationResult item)
            {
                // An item of another result type fails this cast.
                Add((RangeResult<double, string>)item);
            }

            IAggregationResult IAggregator<IAggregationResult>.GetResult()
            {
                return GetResult();
            }
        }
    }
}
