/*
 * Merges double range results, such as RangeDoubleAggregation partials, into one range spanning
 * the lowest minimum and the highest maximum. It uses the same NaN-lowest order as the first
 * stage. The singleton Instance is its own Next, so merging can repeat. Each GetAggregator call
 * yields an independent Aggregator.
 */
using System;

namespace IxbeDor.Insight.DataProcessing.Aggregations
{
    internal sealed class RangeDoubleNextAggregation
        : IAggregation<RangeResult<double, string>, RangeResult<double, string>>, IAggregation<IAggregationResult>
    {
        private RangeDoubleNextAggregation()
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

        public static RangeDoubleNextAggregation Instance { get; } = new RangeDoubleNextAggregation();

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
                // A null result throws, and results without a value are skipped without marking
                // Any.
                if (value.HasValue)
                {
                    // A NaN incoming minimum always wins and then sticks, because nothing compares
                    // below NaN with <. Merging NaN..2 with 1..5 keeps NaN as the minimum.
                    if (
                        !Any ||
                        value.Minimum < Minimum ||
                        double.IsNaN(value.Minimum)
                    )
                    {
                        Minimum = value.Minimum;
                    }

                    // A NaN running maximum is replaced by any later maximum, and a NaN incoming
                    // maximum never lowers a numeric one. Continuing the example above, the merged
                    // maximum becomes 5.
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

                // The range text is recomputed from the merged bounds rather than taken from any
                // input.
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
                // A non-matching item type fails this cast.
                Add((RangeResult<double, string>)item);
            }

            IAggregationResult IAggregator<IAggregationResult>.GetResult()
            {
                return GetResult();
            }
        }
    }
}
